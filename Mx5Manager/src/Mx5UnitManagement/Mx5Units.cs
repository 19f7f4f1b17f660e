/*
 * Builds units from the attached devices by listing them through the core API. Each device goes
 * into the first unit whose Add accepts it, or into a new unit otherwise. Construction runs
 * Refresh, and each Refresh discards the previous units.
 */
using System.Collections.Generic;

using Mx5Cpp;
using DraveDor;

namespace Mx5Manager.Mx5UnitManagement
{
    public class Mx5Units
    {
        private List<Mx5UsbDevice> Devices;
        private List<Mx5Unit> Units;

        public Mx5Units() {
            Refresh();
        }

        public List<Mx5Unit> UNITS {
            get {
                return Units;
            }
        }

        public void Refresh() {
            Units = null;

            Devices = DraveDorApi.GetDevices();

            // UNITS stays null when no devices are found. Example: d1 and d2 share an id and d3
            // differs. d1 starts U1, d2 joins U1, and d3 is refused by U1 and starts U2.
            if (Devices != null) {

                foreach (Mx5UsbDevice device in Devices) {
                    if (Units == null) {
                        Units = new List<Mx5Unit>();

                        Mx5Unit unit = new Mx5Unit(device);
                        Units.Add(unit);
                    }
                    else {
                        bool grouped = false;
                        foreach (Mx5Unit temp in Units) {
                            if (temp.Add(device)) {
                                grouped = true;
                                break;
                            }
                        }

                        if (!grouped) {
                            Mx5Unit unit = new Mx5Unit(device);
                            Units.Add(unit);
                        }
                    }
                }
            }
        }
    }
}
