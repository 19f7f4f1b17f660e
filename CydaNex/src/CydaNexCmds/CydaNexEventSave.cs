/*
 * Carries a text event for a save command.
 */
namespace CydaNex.CydaNexCmds
{
    public class CydaNexEventSave : CydaNexEvent
    {
        private string Event;

        /// <summary>
        /// The default text is empty rather than null.
        /// </summary>
        public CydaNexEventSave()
        {
            Event = string.Empty;
        }

        public CydaNexEventSave(string Event)
        {
            this.Event = Event;
        }

        public override string GetEvent()
        {
            return Event;
        }
    }
}
