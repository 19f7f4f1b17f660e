namespace CydaNex.CydaNexCmds
{
    public class CydaNexEventFmd : CydaNexEvent
    {
        private string Event;

        public CydaNexEventFmd()
        {
            Event = string.Empty;
        }

        public CydaNexEventFmd(string Event)
        {
            this.Event = Event;
        }

        public override string GetEvent()
        {
            return Event;
        }
    }
}
