using System.Linq;

namespace Selmetra.MK8
{
    /// <summary>
    /// Tuning characteristics as reported by a module, compared against the Tuningdata table to
    /// find its frequency.
    /// </summary>
    public class Moduledata
    {
        /// <summary>
        /// Radio Frequency at the time of calibration (up to version 5.x.x)
        /// </summary>
        public int RadioFrequencyId { get; set; }
        /// <summary>
        /// Code specified by the module (up to version 5.x.x)
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// The low byte (or part of) of the three bytes used to tune the device radio frequency
        /// </summary>
        public int F0 { get; set; }
        /// <summary>
        /// The medium byte (or part of) of the three bytes used to tune the device radio frequency
        /// </summary>
        public int F1 { get; set; }
        /// <summary>
        /// The high byte (or part of) of the three bytes used to tune the device radio frequency
        /// </summary>
        public int F2 { get; set; }
        /// <summary>
        /// Radio chip (V1/V2/V3 register selection). Determines Power bitfield location and FPA Curve used.
        /// Values 108/110/111/112/114 are for V1, while 107 is V2 and 113/115/116 are V3
        /// </summary>
        public int RegisterSelection { get; set; }
        /// <summary>
        /// MOSFET Power setting. Determines amount of power used in transmit
        /// </summary>
        public int Power { get; set; }
        /// <summary>
        /// Tuning number set on module
        /// </summary>
        public long TuningNumber { get; set; }
        /// <summary>
        /// Calculated offset needed to achieve target frequency
        /// </summary>
        public long TuningNumberOffset { get; set; }
        /// <summary>
        /// length of complete message
        /// </summary>
        public int MessageLength { get; set; }
        /// <summary>
        /// Matching table entry, if one has been looked up; nothing in this class assigns it.
        /// </summary>
        public Tuningdata TuningData { get; set; }

        /// <summary>
        /// The cal module frequncy divisor, subtract this from the target frequncy divisor to determine if adjustment can be done in firmware
        /// </summary>
        public long FrequencyDivisor => (long)(F0) + (F1 << 8) + (F2 << 16);

        public Moduledata()
        {
        }

        /// <summary>
        /// Reads bytes 2 to 7 of a raw module reply; the array must hold at least 8 bytes or an
        /// index exception is thrown.
        /// </summary>
        public Moduledata(byte[] rawData)
        {
            F0 = rawData[2];
            F1 = rawData[3];
            F2 = rawData[4];
            RegisterSelection = rawData[5];
            Code = rawData[6];
            Power = rawData[7];
            // The tuning number starts as the divisor formed from the three received tuning bytes.
            TuningNumber = FrequencyDivisor;
            // Records the full reply length, including bytes not parsed here.
            MessageLength = rawData.Count();
        }
    }
}
