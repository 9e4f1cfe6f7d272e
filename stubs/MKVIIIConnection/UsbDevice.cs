// Stand-in for the maker's USB-UART connection library (MKVIIIConnection):
// the description of one attached USB device, as listed by MKVIIIBoardConnection.ListDevices.

namespace IMC.ATE.UartConnection
{
    /// <summary>
    /// One attached USB device.
    /// </summary>
    public class UsbDevice
    {
        /// <summary>
        /// The device description, e.g. "Selmetra USB".
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The USB serial number of the device.
        /// </summary>
        public string SerialNumber { get; set; }
    }
}
