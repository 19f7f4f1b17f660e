namespace Mx5Manager
{
    /// <summary>
    /// Values of Mx5DeviceManager.getMaster (CydaNex DEVICE_TYPE): 1 = BL3 unit, 2 = serial.
    /// </summary>
    public static class DeviceType
    {
        public const int Unit = 1;
        public const int SRL = 2;
    }
}
