/*
 * Carries a text event for a browse command.
 */
namespace CydaNex.CydaNexCmds
{
    public class CydaNexEventBrowse : CydaNexEvent
    {
        private string Event;

        /// <summary>
        /// The default text is empty rather than null, so readers need no null check.
        /// </summary>
        public CydaNexEventBrowse()
        {
            Event = string.Empty;
        }

        public CydaNexEventBrowse(string Event)
        {
            this.Event = Event;
        }

        public override string GetEvent()
        {
            return Event;
        }
    }
}
