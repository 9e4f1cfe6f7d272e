/*
 * Lists calibration channel kinds by numeric code; the codes are sparse (4, 11, 12 and 14 have no
 * member), so casting an arbitrary integer can give an unnamed value.
 */
namespace Selmetra.MK8
{
    public enum CalibrationChannelTypes
    {
        Unknown = 0,
        Humidity = 1,
        Thermistor = 2,
        PT100 = 3,
        Linear = 5,
        Lux = 6,
        Uv = 7,
        PrecisionTc = 8,
        DiffPressure = 9,
        Digital = 10,
        PrecusionKTc = 13,
        Counter = 15,
        AbsoluteHumidity = 16,
        DewPointMargin = 17,
        CurrentClamp = 18,
        Filler1 = 240
    }
}
