namespace GarteTro.Models
{
    /// <summary>
    /// Defines the default devices, added specifically for the purpose to distinguish between no devices and 
    /// single device.
    /// </summary>
    public enum EnumDefaultDeviceID
    {
        /// <summary>
        /// Default ID for no devices.
        /// </summary>
        NO_DEVICE = 0,

        /// <summary>
        /// Default ID for single device.
        /// </summary>
        SINGLE_DEVICE = 1
    }
}
