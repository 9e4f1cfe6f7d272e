/*
 * Bit flags for per-channel options; the highest is 0x80, so all fit in eight bits and combine
 * with OR, e.g. UseOffsetChannel | HiddenChannel is 9.
 */
namespace Selmetra.MK8
{
    using System;

    [Flags]
    public enum ChannelConfiguration
    {
        UseOffsetChannel = 1,
        AlarmPersists = 2,
        UseChargePump = 4,
        HiddenChannel = 8,
        Unknown1 = 0x10,
        Unknown2 = 0x20,
        Unknown3 = 0x40,
        Unknown4 = 0x80
    }
}
