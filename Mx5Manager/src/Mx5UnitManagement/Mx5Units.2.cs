/*
 * Builds the unit list from the devices reported by DraveDorApi.GetDevices. Refresh clears the
 * list, starts a unit with the first device, and offers each later device to the existing units in
 * order. A device joins the first unit that accepts it, or else starts a new one. Each offer opens
 * the device to read its group id, so one device may be opened several times. Example: A and B
 * share a group id and C differs, giving units [A, B] and [C].
 */
using System;
using System.Collections.Generic;
using Mx5Cpp;
using DraveDor;

namespace Mx5Manager.Mx5UnitManagement
{
    public class Mx5Units
    {
        private List<Mx5UsbDevice> Devices;
        private List<Mx5Unit> Units;

        public Mx5Units()
        {
            // The list is built as soon as the object is created.
            Refresh();
        }

        public List<Mx5Unit> UNITS
        {
            get { return Units; }
        }

        public void Refresh()
        {
            // Stays null when GetDevices returns null or an empty list.
            Units = null;
            Devices = DraveDorApi.GetDevices();
            if (Devices != null)
            {
                foreach (Mx5UsbDevice Device in Devices)
                {
                    // The first device starts a unit without any group check, even when its key is
                    // null.
                    if (Units == null)
                    {
                        Units = new List<Mx5Unit>();
                        Mx5Unit NewUnit = new Mx5Unit(Device);
                        Units.Add(NewUnit);
                    }
                    else
                    {
                        Boolean Grouped = false;
                        foreach (Mx5Unit Unit in Units)
                        {
                            if (Unit.Add(Device))
                            {
                                Grouped = true;
                                break;
                            }
                        }
                        // A device with a null or zero key is refused by every unit and so always
                        // ends up in a unit of its own.
                        if (Grouped == false)
                        {
                            Mx5Unit NewUnit = new Mx5Unit(Device);
                            Units.Add(NewUnit);
                        }
                    }
                }
            }
        }
    }
}
