namespace CydaNex.CydaNexCmds
{
    public class CydaNexEventFwLoader : CydaNexEvent
    {
        private string Event;

        public CydaNexEventFwLoader()
        {
            Event = string.Empty;
        }

        public CydaNexEventFwLoader(string Event)
        {
            this.Event = Event;
        }

        public override string GetEvent()
        {
            return Event;
        }
    }
}
