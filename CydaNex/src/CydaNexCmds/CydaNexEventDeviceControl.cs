/*
 * Carries a text event for a device-control command.
 */
namespace CydaNex.CydaNexCmds
{
    public class CydaNexEventDeviceControl : CydaNexEvent
    {
        private string Event;

        /// <summary>
        /// The default text is empty rather than null, so callers can read it without a null check.
        /// </summary>
        public CydaNexEventDeviceControl()
        {
            Event = string.Empty;
        }

        public CydaNexEventDeviceControl(string Event)
        {
            this.Event = Event;
        }

        public override string GetEvent()
        {
            return Event;
        }
    }
}
