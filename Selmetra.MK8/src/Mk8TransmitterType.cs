namespace Selmetra.MK8
{
    /// <summary>
    /// Transmitter kinds numbered 0 to 6, with No_Transmitter at 0 as the default value.
    /// </summary>
    public enum Mk8TransmitterType
    {
        No_Transmitter = 0,
        Cdp_Fixed_Frequency = 1,
        Cdp_Synthesised = 2,
        WD_ST500 = 3,
        ZALVERO_V1 = 4,
        IMCB = 5,
        ZALVERO_Legacy = 6
    }
}
