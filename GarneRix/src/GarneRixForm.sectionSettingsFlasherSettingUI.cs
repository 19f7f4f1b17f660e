/*
 * Holds the flasher tab page and a counters setting exposed through COUNTERS, with UpdateUiFlag
 * raised from construction until the first UpdateUI call clears it.
 */
using DraveDor;
using Mx5Manager.Mx5Settings;
using System.Windows.Forms;

namespace GarneRix
{
    public partial class GarneRixForm : Form
    {
        public partial class FlasherSettingUI
        {
            TabPage FlasherTabPage;
            
            public ModuleFwupUI Host;
            private Mx5SettingFlasherCounters FlasherCounters;

            bool UpdateUiFlag;

            public FlasherSettingUI(TabPage FlasherTabPage)
            {
                this.FlasherTabPage = FlasherTabPage;

                FlasherCounters = null;

                // The flag starts raised, so it stays set until UpdateUI runs.
                UpdateUiFlag = true;
            }

            /// <summary>
            /// Null until it is assigned; the constructor clears it.
            /// </summary>
            public Mx5SettingFlasherCounters COUNTERS { get { return FlasherCounters; } }

            public void UpdateUI(Mx5SettingFlasherCounters Counters)
            {
                UpdateUiFlag = true;

                UpdateUiFlag = false;
            }

        }
    }
}
