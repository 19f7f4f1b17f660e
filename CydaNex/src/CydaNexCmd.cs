/*
 * Base for commands; the empty Proc is meant to be overridden.
 */
namespace CydaNex
{
    abstract public class CydaNexCmd : CydaNex
    {
        public override void Proc()
        {
        }
    }
}
