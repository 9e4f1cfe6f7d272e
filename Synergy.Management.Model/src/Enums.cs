/*
 * Declares shared calibration vocabulary: numbered calibration fields, byte-sized channel type
 * codes, URL and alarm results, and an interface met by the linear, UV, lux and counter
 * calibration models.
 */
namespace Synergy.Management.Model
{
    /// <summary>
    /// Fields are numbered 0 to 33 without gaps; Title follows at 34.
    /// </summary>
    public enum SynergyCalibrationField : int
    {
        #region our numbers
        HighCalibration = 0,
        MidCalibration = 1,
        LowCalibration = 2,
        HighRaw = 3,
        MidRaw = 4,
        LowRaw = 5,
        DecimalPlaces = 6,
        Units = 7,
        HardwareSerialNumber = 8,
        LoadResK = 9,
        RefResK = 10,
        CoefA = 11,
        CoefB = 12,
        CoefC = 13,
        Offset = 14,
        Gain = 15,
        CountAtZero = 16,
        CountAtµV = 17,
        µVCalibration = 18,
        MeasuredHigh = 19,
        MeasuredMid = 20,
        MeasuredLow = 21,
        RefTemperature = 22,
        ZeroOffset_10C = 23,
        ZeroOffset_12C = 24,
        ZeroOffset_14C = 25,
        ZeroOffset_16C = 26,
        ZeroOffset_18C = 27,
        ZeroOffset_20C = 28,
        ZeroOffset_22C = 29,
        ZeroOffset_24C = 30,
        ZeroOffset_26C = 31,
        ZeroOffset_28C = 32,
        ZeroOffset_30C = 33,
        #endregion
        Title = 34
    }

    /// <summary>
    /// Backed by a byte; codes 4, 0xB, 0xC and 0xE are unassigned.
    /// </summary>
    public enum ChannelType : byte
    {
        Unknown = 0x0,
        HUMIDITY = 0x1,
        THERMISTOR = 0x2,
        PT100 = 0x3,
        LINEAR = 0x5,
        LUX = 0x6,
        UV = 0x7,
        PRECISIONTC = 0x8,
        DIFFPRESSURE = 0x9,
        DIGITAL = 0xA,
        PRECISIONKTC = 0xD,
        COUNTER = 0xF,
        ABSOLUTEHUMIDITY = 0x10,
        DEWPOINTMARGIN = 0x11,
        CURRENTCLAMP = 0x12,

        FILLER1 = 0xF0
    }

    /// <summary>
    /// The base calibration class already supplies the four identity members, so implementers add
    /// only HardwareSerial, Offset and Gain.
    /// </summary>
    public interface IDefaultChannelModel
    {
         int SensorID { get; set; }
         int TxID { get; set; }
         int ChannelID { get; set; }
         string ChannelTypeName { get; set; }
         string HardwareSerial { get; set; }
         float Offset { get; set; }
         float Gain { get; set; }
    }

    public enum UrlResult
    {
        Failed = 0,
        OK = 1,
        Modified = 2
    }

    /// <summary>
    /// The numbers rank severity, so the lower of Green (3) and Orange (2) is Orange, the worse
    /// state.
    /// </summary>
    public enum AlarmStatus
    {
        Green = 3, // Best

        Red = 1, // Worst

        Orange = 2 // Intermediate
    }
}
