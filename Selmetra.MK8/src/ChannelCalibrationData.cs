/*
 * Describes channel calibration records and converts them to and from bytes.
 * HardwareCharacteristics gives the raw reading range for a channel type. ChannelCalibrationData
 * holds the fields every record shares, and its Serialize picks the subtype writer from the
 * channel type. ThreePointCalibrationConfig and LinearCalibrationConfig each read and write one
 * record, padded to 133 bytes: a channel type byte, two 16-bit alarms and a 16-byte serial, then
 * their own fields. Deserialize takes the display table location and channel number from the
 * caller rather than from the bytes, and Serialize never writes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static System.Linq.Enumerable;

namespace Selmetra.MK8
{
    public class HardwareCharacteristics
    {
        public int Resolution { get; set; }
        public int MinimumRaw { get; set; }
        public int MaximumRaw { get; set; }
        public bool RequiresOffsetTable { get; set; }
        public byte ThermocoupleType { get; set; } //Linearisation method

        /// <summary>
        /// Returns a new object instead of filling this one, so any instance can serve as the
        /// lookup. Precision thermocouple types get a signed 14-bit range: 2^14 = 16384 steps, from
        /// -8192 to 8191, with an offset table required. Every other type, unknown ones included,
        /// gets an unsigned 12-bit range of 0 to 4095 with no offset table. Both branches set
        /// ThermocoupleType to 0.
        /// </summary>
        public HardwareCharacteristics GetHardwareCharacteristics(CalibrationChannelTypes channelType)
        {
            HardwareCharacteristics result = new HardwareCharacteristics();
            if (channelType == CalibrationChannelTypes.PrecisionTc || channelType == CalibrationChannelTypes.PrecusionKTc)
            {
                result.Resolution = 14;
                result.MinimumRaw = -8192;
                result.MaximumRaw = 8191;
                result.RequiresOffsetTable = true;
                result.ThermocoupleType = 0;
            }
            else
            {
                result.Resolution = 12;
                result.MinimumRaw = 0;
                result.MaximumRaw = 4095;
                result.RequiresOffsetTable = false;
                result.ThermocoupleType = 0;
            }
            return result;
        }
    }

    public class ChannelCalibrationData
    {
        public CalibrationChannelTypes ChannelType { get; set; }
        public int HighAlarm { get; set; }
        public int LowAlarm { get; set; }
        public string HardwareSerial { get; set; }
        public int ChannelNumber { get; set; }
        public int DisplayTableEeprom { get; set; }
        public int DisplayTablePointer { get; set; }

        /// <summary>
        /// Chooses the writer from channelType, not from data.ChannelType, so the two can differ.
        /// data must be an instance of the matching subtype or the cast throws
        /// InvalidCastException. Humidity and Thermistor share the three-point layout, and both
        /// precision thermocouple types share one writer. A fresh subtype instance is made only to
        /// call its Serialize. Unknown types return an empty list rather than throwing.
        /// </summary>
        public List<byte> Serialize(ChannelCalibrationData data, CalibrationChannelTypes channelType)
        {
            switch (channelType)
            {
                case CalibrationChannelTypes.Digital:
                    DigitalCalibrationConfig digital = new DigitalCalibrationConfig();
                    return digital.Serialize((DigitalCalibrationConfig)data);
                case CalibrationChannelTypes.Linear:
                    LinearCalibrationConfig linear = new LinearCalibrationConfig();
                    return linear.Serialize((LinearCalibrationConfig)data);
                case CalibrationChannelTypes.Lux:
                    LuxCalibrationConfig lux = new LuxCalibrationConfig();
                    return lux.Serialize((LuxCalibrationConfig)data);
                case CalibrationChannelTypes.Uv:
                    UvCalibrationConfig uv = new UvCalibrationConfig();
                    return uv.Serialize((UvCalibrationConfig)data);
                case CalibrationChannelTypes.PT100:
                    PlatinumCalibrationConfig platinum = new PlatinumCalibrationConfig();
                    return platinum.Serialize((PlatinumCalibrationConfig)data);
                case CalibrationChannelTypes.Humidity:
                case CalibrationChannelTypes.Thermistor:
                    ThreePointCalibrationConfig threePoint = new ThreePointCalibrationConfig();
                    return threePoint.Serialize((ThreePointCalibrationConfig)data);
                case CalibrationChannelTypes.DiffPressure:
                    DifferentialPressureCalibrationConfig diffPressure = new DifferentialPressureCalibrationConfig();
                    return diffPressure.Serialize((DifferentialPressureCalibrationConfig)data);
                case CalibrationChannelTypes.PrecisionTc:
                case CalibrationChannelTypes.PrecusionKTc:
                    PrecisionThermocoupleCalibrationConfig precisionTc = new PrecisionThermocoupleCalibrationConfig();
                    return precisionTc.Serialize((PrecisionThermocoupleCalibrationConfig)data);
                default:
                    return new List<byte>();
            }
        }
    }

    /// <summary>
    /// Record used for Humidity and Thermistor channels: three doubles, three 16-bit raw values
    /// and, for Thermistor only, a load resistance double.
    /// </summary>
    public class ThreePointCalibrationConfig : ChannelCalibrationData
    {
        public double CalH { get; set; }
        public double CalM { get; set; }
        public double CalL { get; set; }
        public int RawH { get; set; }
        public int RawM { get; set; }
        public int RawL { get; set; }
        public double LoadResistance { get; set; }

        /// <summary>
        /// Reads the alarms as the signed 16-bit values Serialize writes, then the 16-byte serial
        /// from offset 5; the doubles start at 21.
        /// </summary>
        public void Deserialize(byte[] data, int displayEeprom, int displayPointer, int channelNumber)
        {
            ChannelNumber = channelNumber;
            // The type byte decides below whether LoadResistance is read, so a Humidity record
            // leaves LoadResistance unchanged.
            ChannelType = (CalibrationChannelTypes)data[0];
            HighAlarm = BitConverter.ToInt16(data, 1);
            LowAlarm = BitConverter.ToInt16(data, 3);
            // Zero padding written by Serialize decodes to '\0' characters, which stay in the
            // string.
            HardwareSerial = Encoding.UTF8.GetString(data, 5, 16);
            CalH = BitConverter.ToDouble(data, 21);
            CalM = BitConverter.ToDouble(data, 29);
            CalL = BitConverter.ToDouble(data, 37);
            // The raw values follow the three doubles at offsets 45, 47 and 49. An array shorter
            // than 51 bytes, or 59 for a Thermistor, throws.
            RawH = BitConverter.ToInt16(data, 45);
            RawM = BitConverter.ToInt16(data, 47);
            RawL = BitConverter.ToInt16(data, 49);
            if (ChannelType == CalibrationChannelTypes.Thermistor)
            {
                LoadResistance = BitConverter.ToDouble(data, 51);
            }
            DisplayTableEeprom = displayEeprom;
            DisplayTablePointer = displayPointer;
        }

        /// <summary>
        /// Uses BitConverter, so the multi-byte fields are in the machine's byte order. Alarms and
        /// raw values are cast to 16 bits, so only their low 16 bits are kept.
        /// </summary>
        public List<byte> Serialize(ThreePointCalibrationConfig data)
        {
            List<byte> result = new List<byte>();
            result.Add((byte)data.ChannelType);
            result.AddRange(BitConverter.GetBytes((short)data.HighAlarm));
            result.AddRange(BitConverter.GetBytes((short)data.LowAlarm));
            // The serial always takes 16 bytes: a longer encoding is cut to 16 bytes.
            if (data.HardwareSerial != null)
            {
                List<byte> temp = Encoding.UTF8.GetBytes(data.HardwareSerial).Take(16).ToList();
                while (temp.Count() < 16)
                    temp.Add(0);
                result.AddRange(temp);
            }
            else
            {
                // A null serial still takes its 16 bytes, as zeros, so the doubles stay at offset
                // 21. It reads back as sixteen '\0' characters, not as null.
                result.AddRange(new byte[16]);
            }
            result.AddRange(BitConverter.GetBytes(data.CalH));
            result.AddRange(BitConverter.GetBytes(data.CalM));
            result.AddRange(BitConverter.GetBytes(data.CalL));
            result.AddRange(BitConverter.GetBytes((ushort)data.RawH));
            result.AddRange(BitConverter.GetBytes((ushort)data.RawM));
            result.AddRange(BitConverter.GetBytes((ushort)data.RawL));
            // Only Thermistor records carry LoadResistance, at bytes 51-58.
            if (data.ChannelType == CalibrationChannelTypes.Thermistor)
            {
                result.AddRange(BitConverter.GetBytes(data.LoadResistance));
            }
            // Pads to the fixed record size: 51 bytes are written, or 59 with LoadResistance, so
            // 82 or 74 zero bytes follow.
            if (result.Count < 133)
            {
                result.AddRange(new byte[133 - result.Count]);
            }
            return result;
        }
    }

    /// <summary>
    /// Record with an integer offset, a double gain, two 16-byte texts and a decimal place byte,
    /// laid out as Offset 21-24, Gain 25-32, Title 33-48, Units 49-64 and DecimalPlace at 65.
    /// </summary>
    public class LinearCalibrationConfig : ChannelCalibrationData
    {
        public int Offset { get; set; }
        public double Gain { get; set; }
        public string Title { get; set; }
        public string Units { get; set; }
        public byte DecimalPlace { get; set; }

        public void Deserialize(byte[] data, int displayEeprom, int displayPointer, int channelNumber)
        {
            ChannelNumber = channelNumber;
            ChannelType = (CalibrationChannelTypes)data[0];
            // Alarms are rebuilt low byte first, as values from 0 to 65535, matching the byte
            // order Serialize writes by hand.
            HighAlarm = (data[2] << 8) + data[1];
            LowAlarm = (data[4] << 8) + data[3];
            // Zero padding in the serial, title and units decodes to '\0' characters, which are
            // kept in the strings.
            HardwareSerial = Encoding.UTF8.GetString(data, 5, 16);
            // Offset is the 4-byte int that Serialize writes at 21, so Gain is read from 25.
            Offset = BitConverter.ToInt32(data, 21);
            Gain = BitConverter.ToDouble(data, 25);
            Title = Encoding.UTF8.GetString(data, 33, 16);
            Units = Encoding.UTF8.GetString(data, 49, 16);
            // data must hold at least 66 bytes; a shorter array throws.
            DecimalPlace = data[65];
            DisplayTableEeprom = displayEeprom;
            DisplayTablePointer = displayPointer;
        }

        public List<byte> Serialize(LinearCalibrationConfig data)
        {
            List<byte> result = new List<byte>();
            result.Add((byte)data.ChannelType);
            // Alarms are split by hand, low byte first, whatever the machine byte order. Only the
            // low 16 bits survive: 70000 (0x11170) is written as 0x70, 0x11 and reads back as
            // 4464.
            result.Add((byte)data.HighAlarm);
            result.Add((byte)(data.HighAlarm >> 8));
            result.Add((byte)data.LowAlarm);
            result.Add((byte)(data.LowAlarm >> 8));
            // Each text takes 16 bytes, padded or cut by its encoded byte count. A null serial,
            // title or units throws.
            if (Encoding.UTF8.GetByteCount(data.HardwareSerial) == 16)
                result.AddRange(Encoding.UTF8.GetBytes(data.HardwareSerial));
            else if (Encoding.UTF8.GetByteCount(data.HardwareSerial) < 16)
            {
                result.AddRange(Encoding.UTF8.GetBytes(data.HardwareSerial));
                result.AddRange(new byte[16 - Encoding.UTF8.GetByteCount(data.HardwareSerial)]);
            }
            else
                result.AddRange(Encoding.UTF8.GetBytes(data.HardwareSerial).Take(16));
            // Offset and Gain go through BitConverter and so use the machine's byte order, unlike
            // the alarms.
            result.AddRange(BitConverter.GetBytes(data.Offset));
            result.AddRange(BitConverter.GetBytes(data.Gain));
            if (Encoding.UTF8.GetByteCount(data.Title) == 16)
                result.AddRange(Encoding.UTF8.GetBytes(data.Title));
            else if (Encoding.UTF8.GetByteCount(data.Title) < 16)
            {
                result.AddRange(Encoding.UTF8.GetBytes(data.Title));
                result.AddRange(new byte[16 - Encoding.UTF8.GetByteCount(data.Title)]);
            }
            else
                result.AddRange(Encoding.UTF8.GetBytes(data.Title).Take(16));
            if (Encoding.UTF8.GetByteCount(data.Units) == 16)
                result.AddRange(Encoding.UTF8.GetBytes(data.Units));
            else if (Encoding.UTF8.GetByteCount(data.Units) < 16)
            {
                result.AddRange(Encoding.UTF8.GetBytes(data.Units));
                result.AddRange(new byte[16 - Encoding.UTF8.GetByteCount(data.Units)]);
            }
            else
                result.AddRange(Encoding.UTF8.GetBytes(data.Units).Take(16));
            result.Add(data.DecimalPlace);
            // 66 bytes are written in all, so 67 zero bytes pad the record to 133.
            while (result.Count < 133)
                result.Add(0);
            return result;
        }
    }
}
