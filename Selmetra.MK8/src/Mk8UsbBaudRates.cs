namespace Selmetra.MK8
{
    /// <summary>
    /// Two baud rate choices whose value is an index, 0 or 1, not the rate itself.
    /// </summary>
    public enum Mk8UsbBaudRates
    {
        B187500 = 0,
        B57600 = 1
    }
}
