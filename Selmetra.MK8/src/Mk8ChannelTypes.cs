namespace Selmetra.MK8
{
    /// <summary>
    /// Channel sensor kinds by code. None is an alias of Unavailable, so both are 0 and ToString on
    /// 0 may print either name; FillerChannel shares 240 with Filler1.
    /// </summary>
    public enum Mk8ChannelTypes
    {
        Unavailable = 0,
        None = Unavailable,
        Unassigned = 1,
        Humidity = 2,
        Thermistor = 3,
        Platinum = 4,
        Thermocouple = 5,
        Linear = 6,
        Lux = 7,
        UV = 8,
        Precision_TC_TypeT = 9,
        Differential_Pressure = 10,
        Precision_TC_TypeK = 11,
        Precision_TC_TypeR = 12,
        Digital = 13,
        FillerChannel = 240
    }
}
