/*
 * Base for commands, responses and events: holds the server link plus the running and stop flags
 * that a worker thread and the server poll.
 */
namespace CydaNex
{
    abstract public class CydaNex
    {
        public bool IsRunning;
        public bool stopFlag;

        public CydaNexServer Server;

        abstract public void Proc();

        /// <summary>
        /// Resets both flags, so Set must run before Proc starts; otherwise a stop request left
        /// over from an earlier run would end Proc at once.
        /// </summary>
        public void Set(CydaNexServer Server)
        {
            this.Server = Server;

            IsRunning = false;
            stopFlag = false;
        }

        public void Stop()
        {
            stopFlag = true;
        }
    }
}
