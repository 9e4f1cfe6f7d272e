namespace Selmetra.MK8
{
    using System;

    /// <summary>
    /// One bit per channel, Channel1 in bit 0 up to Channel8 in bit 7; e.g. channels 1 and 3 give
    /// 5.
    /// </summary>
    [Flags]
    public enum Mk8EnabledChannels
    {
        Channel1 = 1,
        Channel2 = 2,
        Channel3 = 4,
        Channel4 = 8,
        Channel5 = 0x10,
        Channel6 = 0x20,
        Channel7 = 0x40,
        Channel8 = 0x80
    }
}
