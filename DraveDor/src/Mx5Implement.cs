using DraveDor.Mx5Comm;

namespace DraveDor
{
    /// <summary>
    /// Which master a Mx5Comm is made for; the value is passed straight to new Mx5Comm(int), so it
    /// equals the Mx5CommDevice type constant of the link that master talks over.
    /// </summary>
    public enum Mx5Implement
    {
        IMPLEMENT_MASTER = Mx5CommDevice.MX5COMMDEVICE_USBHID,
        IMPLEMENT_SRLMASTER = Mx5CommDevice.MX5COMMDEVICE_SERIAL
    }
}
