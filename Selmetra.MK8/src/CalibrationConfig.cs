/*
 * Converts fixed-layout calibration records of up to 133 bytes into objects for each sensor type,
 * and back. Every record starts with the same 21-byte header: the channel type at byte 0, the high
 * alarm at bytes 1-2, the low alarm at bytes 3-4, and a 16-byte UTF-8 hardware serial at bytes
 * 5-20. The fields for each sensor type are packed from byte 21. Each Deserialize fills the
 * inherited header properties from the array and takes the channel number and display table
 * location from its arguments, which are not part of the record. Each Serialize rebuilds the same
 * offsets and zero-pads the list to 133 bytes.
 */
using System;

namespace Selmetra.MK8
{
    /// <summary>
    /// Platinum resistance record: three calibration doubles with matching 16-bit raw counts, wire
    /// and sensor type bytes, a reference resistance and three coefficient doubles, ending at byte
    /// 85.
    /// </summary>
    public class PlatinumCalibrationConfig : ChannelCalibrationData
    {
        public Double CalH { get; set; } //High Temp   
        public Double CalM { get; set; } //Medium Temp
        public Double CalL { get; set; } //Low Temp
        public Int32 RawH { get; set; } //High Temp RAW Measurement, temp scale
        public Int32 RawM { get; set; } //Medium Temp RAW Measurement, temp scale
        public Int32 RawL { get; set; } //Low Temp RAW Measurement, temp scale
        public Byte WireType { get; set; } //Wire Type, 0 2 wire, 1 3 wire, 2 4 wire
        public Double ReferenceResistance { get; set; }
        public Byte PTType { get; set; } // PT100 / PT500 / PT1000
        public Double CoffA { get; set; } //PT100 Coefficient A
        public Double CoffB { get; set; } //PT100 Coefficient B
        public Double CoffC { get; set; } //PT100 Coefficient C
        
        /// <summary>
        /// Needs data.Length of at least 85, where CoffC ends. A shorter array makes BitConverter
        /// throw partway through, after the earlier properties are already assigned. A null array
        /// fails at data[0].
        /// </summary>
        public void Deserialize(byte[] data, Int32 displayEeprom, Int32 displayPointer, Int32 channelNumber)
        {
            this.ChannelNumber = channelNumber;
            // The byte is cast without a range check, so a value with no named
            // CalibrationChannelTypes member still lands in ChannelType.
            this.ChannelType = (CalibrationChannelTypes)data[0];
            // Alarms are signed 16-bit little-endian, low byte first: data[1]=0x2C, data[2]=0x01
            // gives 300, and 0xFFF6 gives -10 for a sub-zero alarm.
            this.HighAlarm = BitConverter.ToInt16(data, 1);
            this.LowAlarm = BitConverter.ToInt16(data, 3);
            // All 16 bytes are decoded as they are, so zero padding after a shorter serial stays
            // in the string as '\0' characters.
            this.HardwareSerial = System.Text.Encoding.UTF8.GetString(data, 5, 16);
                        
            // BitConverter reads in host byte order, and the eight-byte doubles sit back to back
            // at 21, 29 and 37.
            this.CalH = BitConverter.ToDouble(data, 21);
            this.CalM = BitConverter.ToDouble(data, 29);
            this.CalL = BitConverter.ToDouble(data, 37);
            
            // Raw values are Int32 properties, but each is stored as only two signed bytes at 45,
            // 47 and 49, so its range is -32768 to 32767.
            this.RawH = BitConverter.ToInt16(data, 45);
            this.RawM = BitConverter.ToInt16(data, 47);
            this.RawL = BitConverter.ToInt16(data, 49);
                        
            this.WireType = data[51];

            this.ReferenceResistance = BitConverter.ToDouble(data, 52);

            this.PTType = data[60];

            this.CoffA = BitConverter.ToDouble(data, 61);
            this.CoffB = BitConverter.ToDouble(data, 69);
            this.CoffC = BitConverter.ToDouble(data, 77);

            // These two values and ChannelNumber come from the caller, not from the record, and
            // Serialize does not write them.
            this.DisplayTableEeprom = displayEeprom;
            this.DisplayTablePointer = displayPointer;
        }

        /// <summary>
        /// Builds the bytes from the data argument, not from this instance, at the same offsets
        /// that Deserialize reads.
        /// </summary>
        public System.Collections.Generic.List<byte> Serialize(PlatinumCalibrationConfig data)
        {
            System.Collections.Generic.List<byte> source = new System.Collections.Generic.List<byte>();

            source.Add((byte)data.ChannelType);

            // Alarms are split by hand, low byte first, so they stay little-endian whatever the
            // host order: a HighAlarm of 300 gives 0x2C then 0x01.
            source.Add((byte)data.HighAlarm);
            source.Add((byte)(data.HighAlarm >> 8));
            source.Add((byte)data.LowAlarm);
            source.Add((byte)(data.LowAlarm >> 8));

            // Sixteen zero bytes fill the serial slot at 5-20, so the following fields start at
            // offset 21 as Deserialize expects. HardwareSerial itself is not written.
            source.AddRange(new byte[16]);

            source.AddRange(BitConverter.GetBytes(data.CalH));
            source.AddRange(BitConverter.GetBytes(data.CalM));
            source.AddRange(BitConverter.GetBytes(data.CalL));

            // The Int16 casts write two bytes per raw value, matching the two-byte reads at 45-50.
            source.AddRange(BitConverter.GetBytes((Int16)data.RawH));
            source.AddRange(BitConverter.GetBytes((Int16)data.RawM));
            source.AddRange(BitConverter.GetBytes((Int16)data.RawL));

            source.Add(data.WireType);
            source.AddRange(BitConverter.GetBytes(data.ReferenceResistance));


            source.Add(data.PTType);
            source.AddRange(BitConverter.GetBytes(data.CoffA));
            source.AddRange(BitConverter.GetBytes(data.CoffB));
            source.AddRange(BitConverter.GetBytes(data.CoffC));

            // Content ends at byte 85, and the loop zero-fills to a fixed 133 bytes. It only pads,
            // so a longer list would be returned as it is.
            while (source.Count < 133)
                source.Add(0);

            return source;
        }
    }

    /// <summary>
    /// Thermocouple record: three 16-bit counts at 21, 23 and 25, then six doubles from 27 to 74
    /// holding the calibration points and measured values.
    /// </summary>
    public class PrecisionThermocoupleCalibrationConfig : ChannelCalibrationData
    {
        public Int32 CountAt0 { get; set; }
        public Int32 CountAtHigh { get; set; }
        public Int32 uvCalibration { get; set; }
        public Double CalH { get; set; } //High Temp   
        public Double CalM { get; set; } //Medium Temp
        public Double CalL { get; set; } //Low Temp
        public Double MeasuredH { get; set; }
        public Double MeasuredM { get; set; }
        public Double MeasuredL { get; set; }

        /// <summary>
        /// Needs at least 75 bytes, where MeasuredL ends. A shorter array throws after the earlier
        /// properties are assigned.
        /// </summary>
        public void Deserialize(byte[] data, Int32 displayEeprom, Int32 displayPointer, Int32 channelNumber)
        {
            this.ChannelNumber = channelNumber;
            this.ChannelType = (CalibrationChannelTypes)data[0];
            this.HighAlarm = BitConverter.ToInt16(data, 1);
            this.LowAlarm = BitConverter.ToInt16(data, 3);
            this.HardwareSerial = System.Text.Encoding.UTF8.GetString(data, 5, 16);

            // Each count is read as signed 16-bit and widened to Int32, so the bytes 0xFF 0xFF
            // give -1, not 65535.
            this.CountAt0 = BitConverter.ToInt16(data, 21);
            this.CountAtHigh = BitConverter.ToInt16(data, 23);
            this.uvCalibration = BitConverter.ToInt16(data, 25);

            this.CalH = BitConverter.ToDouble(data, 27);
            this.CalM = BitConverter.ToDouble(data, 35);
            this.CalL = BitConverter.ToDouble(data, 43);
            this.MeasuredH = BitConverter.ToDouble(data, 51);
            this.MeasuredM = BitConverter.ToDouble(data, 59);
            this.MeasuredL = BitConverter.ToDouble(data, 67);
            this.DisplayTableEeprom = displayEeprom;
            this.DisplayTablePointer = displayPointer;
        }

        public System.Collections.Generic.List<byte> Serialize(PrecisionThermocoupleCalibrationConfig data)
        {
            System.Collections.Generic.List<byte> source = new System.Collections.Generic.List<byte>();

            source.Add((byte)data.ChannelType);

            source.Add((byte)data.HighAlarm);
            source.Add((byte)(data.HighAlarm >> 8));
            source.Add((byte)data.LowAlarm);
            source.Add((byte)(data.LowAlarm >> 8));

            source.AddRange(new byte[16]);

            // Casting to Int16 keeps the two-byte width of the reads at 21-26, so only values from
            // -32768 to 32767 come back unchanged after a later Deserialize.
            source.AddRange(BitConverter.GetBytes((Int16)data.CountAt0));
            source.AddRange(BitConverter.GetBytes((Int16)data.CountAtHigh));
            source.AddRange(BitConverter.GetBytes((Int16)data.uvCalibration));

            source.AddRange(BitConverter.GetBytes(data.CalH));
            source.AddRange(BitConverter.GetBytes(data.CalM));
            source.AddRange(BitConverter.GetBytes(data.CalL));
            source.AddRange(BitConverter.GetBytes(data.MeasuredH));
            source.AddRange(BitConverter.GetBytes(data.MeasuredM));
            source.AddRange(BitConverter.GetBytes(data.MeasuredL));

            // Content ends at byte 75 before the padding.
            while (source.Count < 133)
                source.Add(0);

            return source;
        }
    }

    /// <summary>
    /// Pressure record: a four-byte offset at 21, gain and reference temperature doubles at 25 and
    /// 33, then eleven 16-bit zero offsets from 41 to 62.
    /// </summary>
    public class DifferentialPressureCalibrationConfig : ChannelCalibrationData
    {
        public Int32 Offset { get; set; }
        public Double Gain { get; set; }
        public Double RefTemp { get; set; }
        public Int16 ZeroOffset0 { get; set; }
        public Int16 ZeroOffset1 { get; set; }
        public Int16 ZeroOffset2 { get; set; }
        public Int16 ZeroOffset3 { get; set; }
        public Int16 ZeroOffset4 { get; set; }
        public Int16 ZeroOffset5 { get; set; }
        public Int16 ZeroOffset6 { get; set; }
        public Int16 ZeroOffset7 { get; set; }
        public Int16 ZeroOffset8 { get; set; }
        public Int16 ZeroOffset9 { get; set; }
        public Int16 ZeroOffset10 { get; set; }
        public Int16[] ZeroOffsets { get; set; }
        /// <summary>
        /// Needs at least 63 bytes, where ZeroOffset10 ends.
        /// </summary>
        public void Deserialize(byte[] data, Int32 displayEeprom, Int32 displayPointer, Int32 channelNumber)
        {
            this.ChannelNumber = channelNumber;
            this.ChannelType = (CalibrationChannelTypes)data[0];
            // Unlike the two classes above, the alarm here is built unsigned from two bytes:
            // data[1]=0xF6 with data[2]=0xFF gives 65526, where ToInt16 would give -10.
            this.HighAlarm = (data[2] << 8) + data[1];
            this.LowAlarm = (data[4] << 8) + data[3];
            this.HardwareSerial = System.Text.Encoding.UTF8.GetString(data, 5, 16);
            // A full four-byte Int32, unlike the two-byte offsets of the lux and UV records.
            this.Offset = BitConverter.ToInt32(data, 21);
            this.Gain = BitConverter.ToDouble(data, 25);
            this.RefTemp = BitConverter.ToDouble(data, 33);
            this.ZeroOffset0 = BitConverter.ToInt16(data, 41);
            this.ZeroOffset1 = BitConverter.ToInt16(data, 43);
            this.ZeroOffset2 = BitConverter.ToInt16(data, 45);
            this.ZeroOffset3 = BitConverter.ToInt16(data, 47);
            this.ZeroOffset4 = BitConverter.ToInt16(data, 49);
            this.ZeroOffset5 = BitConverter.ToInt16(data, 51);
            this.ZeroOffset6 = BitConverter.ToInt16(data, 53);
            this.ZeroOffset7 = BitConverter.ToInt16(data, 55);
            this.ZeroOffset8 = BitConverter.ToInt16(data, 57);
            this.ZeroOffset9 = BitConverter.ToInt16(data, 59);
            this.ZeroOffset10 = BitConverter.ToInt16(data, 61);
            // The array copies the eleven properties in index order, with ZeroOffset0 at index 0
            // and ZeroOffset10 at index 10.
            System.Collections.Generic.List<Int16> zeroOffsets = new System.Collections.Generic.List<Int16>();
            zeroOffsets.Add(ZeroOffset0);
            zeroOffsets.Add(ZeroOffset1);
            zeroOffsets.Add(ZeroOffset2);
            zeroOffsets.Add(ZeroOffset3);
            zeroOffsets.Add(ZeroOffset4);
            zeroOffsets.Add(ZeroOffset5);
            zeroOffsets.Add(ZeroOffset6);
            zeroOffsets.Add(ZeroOffset7);
            zeroOffsets.Add(ZeroOffset8);
            zeroOffsets.Add(ZeroOffset9);
            zeroOffsets.Add(ZeroOffset10);
            this.ZeroOffsets = zeroOffsets.ToArray();
            this.DisplayTableEeprom = displayEeprom;
            this.DisplayTablePointer = displayPointer;
        }

        /// <summary>
        /// Writes the eleven ZeroOffsetN properties, not the ZeroOffsets array, so only changes
        /// made to the properties reach the output.
        /// </summary>
        public System.Collections.Generic.List<byte> Serialize(DifferentialPressureCalibrationConfig data)
        {
            System.Collections.Generic.List<byte> source = new System.Collections.Generic.List<byte>();

            source.Add((byte)data.ChannelType);

            source.Add((byte)data.HighAlarm);
            source.Add((byte)(data.HighAlarm >> 8));
            source.Add((byte)data.LowAlarm);
            source.Add((byte)(data.LowAlarm >> 8));

            source.AddRange(new byte[16]);

            // GetBytes on the Int32 emits four bytes at 21-24, matching ToInt32 on read.
            source.AddRange(BitConverter.GetBytes(data.Offset));
            source.AddRange(BitConverter.GetBytes(data.Gain));
            source.AddRange(BitConverter.GetBytes(data.RefTemp));

            source.AddRange(BitConverter.GetBytes(data.ZeroOffset0));
            source.AddRange(BitConverter.GetBytes(data.ZeroOffset1));
            source.AddRange(BitConverter.GetBytes(data.ZeroOffset2));
            source.AddRange(BitConverter.GetBytes(data.ZeroOffset3));
            source.AddRange(BitConverter.GetBytes(data.ZeroOffset4));
            source.AddRange(BitConverter.GetBytes(data.ZeroOffset5));
            source.AddRange(BitConverter.GetBytes(data.ZeroOffset6));
            source.AddRange(BitConverter.GetBytes(data.ZeroOffset7));
            source.AddRange(BitConverter.GetBytes(data.ZeroOffset8));
            source.AddRange(BitConverter.GetBytes(data.ZeroOffset9));
            source.AddRange(BitConverter.GetBytes(data.ZeroOffset10));
            

            // Content ends at byte 63 before the padding.
            while (source.Count < 133)
                source.Add(0);

            return source;
        }
    }

    /// <summary>
    /// Digital record carries only the common header, so everything after byte 20 is zero when
    /// serialized.
    /// </summary>
    public class DigitalCalibrationConfig : ChannelCalibrationData
    {
        /// <summary>
        /// Needs at least 21 bytes, the end of the serial slot.
        /// </summary>
        public void Deserialize(byte[] data, Int32 displayEeprom, Int32 displayPointer, Int32 channelNumber)
        {
            this.ChannelNumber = channelNumber;
            this.ChannelType = (CalibrationChannelTypes)data[0];
            this.HighAlarm = (data[2] << 8) + data[1];
            this.LowAlarm = (data[4] << 8) + data[3];
            this.HardwareSerial = System.Text.Encoding.UTF8.GetString(data, 5, 16);
            this.DisplayTableEeprom = displayEeprom;
            this.DisplayTablePointer = displayPointer;
        }
        
        public System.Collections.Generic.List<byte> Serialize(DigitalCalibrationConfig data)
        {
            System.Collections.Generic.List<byte> source = new System.Collections.Generic.List<byte>();

            source.Add((byte)data.ChannelType);

            source.Add((byte)data.HighAlarm);
            source.Add((byte)(data.HighAlarm >> 8));
            source.Add((byte)data.LowAlarm);
            source.Add((byte)(data.LowAlarm >> 8));

            source.AddRange(new byte[16]);
            
            // The header fills 21 bytes, so 112 zero bytes follow.
            while (source.Count < 133)
                source.Add(0);

            return source;
        }
    }

    /// <summary>
    /// Lux record: a gain double at 21 and an offset at 29.
    /// </summary>
    public class LuxCalibrationConfig : ChannelCalibrationData
    {
        public Double Gain { get; set; }
        public Int32 Offset { get; set; }
        
        public void Deserialize(byte[] data, Int32 displayEeprom, Int32 displayPointer, Int32 channelNumber)
        {
            this.ChannelNumber = channelNumber;
            this.ChannelType = (CalibrationChannelTypes)data[0];
            this.HighAlarm = (data[2] << 8) + data[1];
            this.LowAlarm = (data[4] << 8) + data[3];
            this.HardwareSerial = System.Text.Encoding.UTF8.GetString(data, 5, 16); 
            this.Gain = BitConverter.ToDouble(data, 21);
            // Only bytes 29-30 are read, as a signed 16-bit value widened to Int32.
            this.Offset = BitConverter.ToInt16(data, 29);
            this.DisplayTableEeprom = displayEeprom;
            this.DisplayTablePointer = displayPointer;
        }
        
        public System.Collections.Generic.List<byte> Serialize(LuxCalibrationConfig data)
        {
            System.Collections.Generic.List<byte> source = new System.Collections.Generic.List<byte>();

            source.Add((byte)data.ChannelType);

            source.Add((byte)data.HighAlarm);
            source.Add((byte)(data.HighAlarm >> 8));
            source.Add((byte)data.LowAlarm);
            source.Add((byte)(data.LowAlarm >> 8));

            source.AddRange(new byte[16]);

            source.AddRange(BitConverter.GetBytes(data.Gain));
            // Offset is an Int32 with no cast, so GetBytes emits four bytes at 29-32, two more
            // than Deserialize reads.
            source.AddRange(BitConverter.GetBytes(data.Offset));

            while (source.Count < 133)
                source.Add(0);

            return source;
        }
    }

    /// <summary>
    /// UV record: a gain double at 21, offset and threshold as signed 16-bit values at 29 and 31,
    /// and one view byte at 33.
    /// </summary>
    public class UvCalibrationConfig : ChannelCalibrationData
    {
        public Double Gain { get; set; }
        public Int32 Offset { get; set; }
        public Int32 Threshold { get; set; }
        public Byte UvDataView { get; set; }
        /// <summary>
        /// Needs at least 34 bytes, where UvDataView sits at index 33.
        /// </summary>
        public void Deserialize(byte[] data, Int32 displayEeprom, Int32 displayPointer, Int32 channelNumber)
        {
            this.ChannelNumber = channelNumber;
            this.ChannelType = (CalibrationChannelTypes)data[0];
            this.HighAlarm = (data[2] << 8) + data[1];
            this.LowAlarm = (data[4] << 8) + data[3];
            this.HardwareSerial = System.Text.Encoding.UTF8.GetString(data, 5, 16);
            this.Gain = BitConverter.ToDouble(data, 21);
            this.Offset = BitConverter.ToInt16(data, 29);
            this.Threshold = BitConverter.ToInt16(data, 31);
            this.UvDataView = data[33];
            this.DisplayTableEeprom = displayEeprom;
            this.DisplayTablePointer = displayPointer;
        }

        public System.Collections.Generic.List<byte> Serialize(UvCalibrationConfig data)
        {
            System.Collections.Generic.List<byte> source = new System.Collections.Generic.List<byte>();

            source.Add((byte)data.ChannelType);

            source.Add((byte)data.HighAlarm);
            source.Add((byte)(data.HighAlarm >> 8));
            source.Add((byte)data.LowAlarm);
            source.Add((byte)(data.LowAlarm >> 8));

            source.AddRange(new byte[16]);

            source.AddRange(BitConverter.GetBytes(data.Gain));
            // Offset and Threshold are cast to Int16 so each takes two bytes, which keeps
            // UvDataView at byte 33.
            source.AddRange(BitConverter.GetBytes((Int16)data.Offset));
            source.AddRange(BitConverter.GetBytes((Int16)data.Threshold));
            source.Add(data.UvDataView);

            // Content ends at byte 34 before the padding.
            while (source.Count < 133)
                source.Add(0);

            return source;
        }
    }

    /// <summary>
    /// Has no members and does not derive from ChannelCalibrationData, so it carries none of the
    /// header properties and no Deserialize or Serialize.
    /// </summary>
    public class DummyCalibrationConfig
    {

    }

}
