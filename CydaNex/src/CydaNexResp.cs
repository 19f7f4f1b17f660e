/*
 * Base for responses; subclasses return their payload as bytes.
 */
namespace CydaNex
{
    abstract public class CydaNexResp : CydaNex
    {
        abstract public byte[] GetResp();
        public override void Proc()
        {
        }
    }
}
