/*
 * Update outcomes; the value 3 of SAVE_AND_REBOOT equals SAVE plus REBOOT.
 */
namespace Mx5Manager.Mx5DeviceManagment.Mx5ProfileManager
{
    public enum MX5MANAGER_UPDATE_RESULT
    {
        NONE = 0,
        SAVE = 1,
        REBOOT = 2,
        SAVE_AND_REBOOT = 3,
        CRASH = 4
    }
}
