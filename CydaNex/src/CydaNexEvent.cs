/*
 * Base for events; subclasses return their text through GetEvent.
 */
namespace CydaNex
{
    abstract public class CydaNexEvent : CydaNex
    {
        abstract public string GetEvent();
        public override void Proc()
        {
        }
    }
}
