/*
 * Units for channel readings, numbered 0 to 11, with NONE at 0 as the default.
 */
namespace Selmetra.MK8
{
    public enum Mk8ChannelUnits
    {
        NONE = 0,
        Degrees_C = 1,
        Degrees_F = 2,
        RH = 3,
        Micro_Volts = 4,
        Milli_Volts = 5,
        Micro_Amps = 6,
        Milli_Amps = 7,
        PPM = 8,
        CO2 = 9,
        Volts = 10,
        Amps = 11
    }
}
