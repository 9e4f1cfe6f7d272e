using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmetra.MK8
{
    /// <summary>
    /// Conversions between the device's raw data and the values SelmetraData hands out: setup
    /// image decoding, raw-to-value conversion, display and offset tables, radio data and times.
    /// </summary>
    public class SelmetraDataHandler
    {
        /// <summary>
        /// Logger times are counted in seconds from this local time.
        /// </summary>
        private static readonly DateTime TimeBase = new DateTime(2000, 1, 1);

        public static byte[] GetSubArray(byte[] data, int index, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// Returns the member of T whose value lies closest to value; for Mk8TransmitInterval 61
        /// gives 60.
        /// </summary>
        public static int GetNearestEnumValue<T>(int value)
        {
            return Enum.GetValues(typeof(T)).Cast<object>().Select(s => Convert.ToInt32(s)).OrderBy(o => Math.Abs(o - value)).First();
        }

        /// <summary>
        /// The 16-bit sum of every byte of the basic setup, the extended logger info, the host
        /// setup after its checksum field, and each channel setup and channel logging record.
        /// </summary>
        public static int CalculateHostSetupChecksum(BasicDeviceSetup basicDeviceSetup, ExtendedLoggerInfo extendedLoggerInfo, HostSetup hostSetup, List<DeviceSetupChannelRecord> channelSetups, List<HostSetupChannelRecord> channelLoggingSetups)
        {
            List<byte> source = new List<byte>();
            source.AddRange(basicDeviceSetup.Serialize(basicDeviceSetup));
            source.AddRange(extendedLoggerInfo.Write(extendedLoggerInfo, basicDeviceSetup));
            source.AddRange(hostSetup.Serialize(hostSetup).Skip(2));
            foreach (DeviceSetupChannelRecord channelSetup in channelSetups)
            {
                source.AddRange(channelSetup.Serialize(channelSetup));
            }

            foreach (HostSetupChannelRecord channelLoggingSetup in channelLoggingSetups)
            {
                source.AddRange(channelLoggingSetup.Serialize(channelLoggingSetup));
            }

            return source.Sum(s => s) & 0xFFFF;
        }

        /// <summary>
        /// Decodes the 1024-byte setup image and the 128-byte FTDI user area.
        /// </summary>
        public static DeviceParameters ProcessDeviceParameters(byte[] flashData, byte[] ftdiData)
        {
            AllPages allPages = new AllPages();
            allPages.Deserialize(flashData);

            SystemConfigurationRecords systemConfigurationRecords = new SystemConfigurationRecords();
            systemConfigurationRecords.Deserialize(ftdiData);

            DeviceParameters deviceParameters = new DeviceParameters
            {
                BasicDeviceSetup = allPages.SettingPages.BasicDeviceSetup,
                ExtendedLoggerInfo = allPages.SettingPages.ExtendedLoggerInfo,
                LoggerInfo = allPages.SettingPages.LoggerInfo,
                HostSetup = allPages.SettingPages.HostSetup,
                ChannelSetups = new List<DeviceSetupChannelRecord>(),
                ChannelLoggingSetups = new List<HostSetupChannelRecord>(),
                SystemConfigurationRecords = systemConfigurationRecords
            };

            foreach (ChannelPage page in allPages.ChannelPages)
            {
                deviceParameters.ChannelSetups.Add(page.SetupA);
                deviceParameters.ChannelSetups.Add(page.SetupB);
                deviceParameters.ChannelLoggingSetups.Add(page.HostA);
                deviceParameters.ChannelLoggingSetups.Add(page.HostB);
            }

            return deviceParameters;
        }

        /// <summary>
        /// The device's start time: whole seconds since 2000-01-01 00:00:00, local time.
        /// </summary>
        public static uint ConvertStartTime(DateTime dateTime)
        {
            return (uint)(dateTime - TimeBase).TotalSeconds;
        }

        public static DateTime ConvertTimeToDateTime(uint time)
        {
            return TimeBase.AddSeconds(time);
        }

        /// <summary>
        /// Converts a raw count with the channel's own calibration: three-point channels
        /// interpolate between the two points on the raw count's side of the mid point, linear
        /// ones apply (raw - Offset) * Gain, differential pressure first takes away the zero
        /// offset at its reference temperature, and precision thermocouples use the line through
        /// (CountAt0, CalL) and (CountAtHigh, CalH). Other types give the raw count.
        /// </summary>
        public static double ConvertFromRaw(int raw, Mk8ChannelTypes channelType, ChannelCalibrationData calibration)
        {
            switch (channelType)
            {
                case Mk8ChannelTypes.Humidity:
                case Mk8ChannelTypes.Thermistor:
                    ThreePointCalibrationConfig threePoint = (ThreePointCalibrationConfig)calibration;
                    return InterpolateThreePoint(raw, threePoint.RawL, threePoint.CalL, threePoint.RawM, threePoint.CalM, threePoint.RawH, threePoint.CalH);

                case Mk8ChannelTypes.Platinum:
                    PlatinumCalibrationConfig platinum = (PlatinumCalibrationConfig)calibration;
                    return InterpolateThreePoint(raw, platinum.RawL, platinum.CalL, platinum.RawM, platinum.CalM, platinum.RawH, platinum.CalH);

                case Mk8ChannelTypes.Linear:
                    LinearCalibrationConfig linear = (LinearCalibrationConfig)calibration;
                    return (raw - linear.Offset) * linear.Gain;

                case Mk8ChannelTypes.Lux:
                    LuxCalibrationConfig lux = (LuxCalibrationConfig)calibration;
                    return (raw - lux.Offset) * lux.Gain;

                case Mk8ChannelTypes.UV:
                    UvCalibrationConfig uv = (UvCalibrationConfig)calibration;
                    return (raw - uv.Offset) * uv.Gain;

                case Mk8ChannelTypes.Differential_Pressure:
                    DifferentialPressureCalibrationConfig differentialPressure = (DifferentialPressureCalibrationConfig)calibration;
                    return (raw - differentialPressure.Offset - GetZeroOffset(differentialPressure, differentialPressure.RefTemp)) * differentialPressure.Gain;

                case Mk8ChannelTypes.Precision_TC_TypeT:
                case Mk8ChannelTypes.Precision_TC_TypeK:
                    PrecisionThermocoupleCalibrationConfig thermocouple = (PrecisionThermocoupleCalibrationConfig)calibration;
                    return thermocouple.CalL + ((raw - thermocouple.CountAt0) * (thermocouple.CalH - thermocouple.CalL) / (thermocouple.CountAtHigh - thermocouple.CountAt0));

                default:
                    return raw;
            }
        }

        private static double InterpolateThreePoint(int raw, int rawL, double calL, int rawM, double calM, int rawH, double calH)
        {
            // The low segment serves raw counts on the low point's side of the mid point, which
            // also holds for channels whose raw count falls as the value rises.
            if ((raw - rawM) * (rawL - rawM) >= 0)
            {
                return calM + ((raw - rawM) * (calL - calM) / (rawL - rawM));
            }

            return calM + ((raw - rawM) * (calH - calM) / (rawH - rawM));
        }

        /// <summary>
        /// The zero offsets are held for 10 to 30 °C in 2-degree steps; between two steps the
        /// offset is interpolated, and outside them the nearest end is used.
        /// </summary>
        private static double GetZeroOffset(DifferentialPressureCalibrationConfig calibration, double temperature)
        {
            short[] zeroOffsets = new[] { calibration.ZeroOffset0, calibration.ZeroOffset1, calibration.ZeroOffset2, calibration.ZeroOffset3, calibration.ZeroOffset4, calibration.ZeroOffset5, calibration.ZeroOffset6, calibration.ZeroOffset7, calibration.ZeroOffset8, calibration.ZeroOffset9, calibration.ZeroOffset10 };
            double position = Math.Max(0, Math.Min(10, (temperature - 10) / 2));
            int index = Math.Min(9, (int)position);
            return zeroOffsets[index] + ((position - index) * (zeroOffsets[index + 1] - zeroOffsets[index]));
        }

        /// <summary>
        /// The channel's display table: the displayed value of every raw count over the channel
        /// type's raw range, lowest count first, each a 4-byte little-endian float. A 12-bit
        /// channel gives 16384 bytes, a 14-bit one 65536.
        /// </summary>
        public byte[] CreateCalibrationTables(ChannelCalibrationData calibration)
        {
            HardwareCharacteristics hardware = new HardwareCharacteristics().GetHardwareCharacteristics(calibration.ChannelType);
            Mk8ChannelTypes channelType = ConvertCalibrationChannelsToMk8Channels(calibration.ChannelType);

            List<byte> table = new List<byte>();
            for (int raw = hardware.MinimumRaw; raw <= hardware.MaximumRaw; raw++)
            {
                table.AddRange(BitConverter.GetBytes((float)ConvertFromRaw(raw, channelType, calibration)));
            }

            return table.ToArray();
        }

        /// <summary>
        /// The zero offset for each whole degree from 10 to 30 °C, 21 signed 16-bit little-endian
        /// counts.
        /// </summary>
        public byte[] CreateOffsetTables(DifferentialPressureCalibrationConfig calibration)
        {
            List<byte> table = new List<byte>();
            for (int temperature = 10; temperature <= 30; temperature++)
            {
                table.AddRange(BitConverter.GetBytes((short)Math.Round(GetZeroOffset(calibration, temperature))));
            }

            return table.ToArray();
        }

        /// <summary>
        /// The cold junction offset for each whole degree from -50 to 77 °C: the counts that the
        /// junction's temperature adds, from the counts per degree between the two calibration
        /// points. 128 signed 16-bit little-endian counts.
        /// </summary>
        public byte[] CreateOffsetTables(PrecisionThermocoupleCalibrationConfig calibration)
        {
            double countsPerDegree = (calibration.CountAtHigh - calibration.CountAt0) / (calibration.CalH - calibration.CalL);

            List<byte> table = new List<byte>();
            for (int temperature = -50; temperature <= 77; temperature++)
            {
                table.AddRange(BitConverter.GetBytes((short)Math.Round(temperature * countsPerDegree)));
            }

            return table.ToArray();
        }

        /// <summary>
        /// Tunes to the selected table entry while keeping the module's own tuning offset, the
        /// distance of its tuning number from the entry it matches now.
        /// </summary>
        public byte[] CalculateNewRadioData(Tuningdata selectedFrequencyData, Moduledata currentFrequencyData, int matchCount)
        {
            Tuningdata currentEntry = new Tuningdata().GetClosestFrequency(currentFrequencyData);
            long tuningOffset = currentEntry != null ? currentFrequencyData.TuningNumber - currentEntry.FrequencyDivisor : 0;

            return CreateRadioData(selectedFrequencyData.FrequencyDivisor + tuningOffset, currentFrequencyData.RegisterSelection, selectedFrequencyData.Code, currentFrequencyData.Power, matchCount);
        }

        /// <summary>
        /// The radio data of the reset entry as the table gives it, with the carrier left off.
        /// </summary>
        public byte[] CreateNewResetRadioData(Tuningdata resetData)
        {
            return CreateRadioData(resetData.FrequencyDivisor, resetData.RegisterSelection, resetData.Code, resetData.Power, 0);
        }

        /// <summary>
        /// Layout (7 bytes): 0-2 tuning number F0, F1, F2 (low byte first), 3 register selection,
        /// 4 code, 5 power, 6 match count (non-zero keys the carrier after the change).
        /// </summary>
        private static byte[] CreateRadioData(long tuningNumber, int registerSelection, int code, int power, int matchCount)
        {
            return new byte[] { (byte)tuningNumber, (byte)(tuningNumber >> 8), (byte)(tuningNumber >> 16), (byte)registerSelection, (byte)code, (byte)power, (byte)matchCount };
        }

        /// <summary>
        /// One readable line for each decoded setting, then one line for each channel.
        /// </summary>
        public List<string> GenerateDeviceParameters(byte[] flashData, byte[] ftdiData)
        {
            DeviceParameters deviceParameters = ProcessDeviceParameters(flashData, ftdiData);
            BasicDeviceSetup basic = deviceParameters.BasicDeviceSetup;
            basic.UpdateTransmitInterval(basic.TransmitIntervalRaw, deviceParameters.SystemConfigurationRecords.WatchdogTime);

            List<string> lines = new List<string>
            {
                string.Format("Serial Number: {0}", basic.SerialNumber),
                string.Format("Transmit ID: {0}", basic.TransmitId),
                string.Format("Transmit Interval: {0} s ({1} watchdog periods)", (int)basic.TransmitInterval, basic.TransmitIntervalRaw),
                string.Format("Alarm Icon Flash Rate: {0}", basic.AlarmIconFlashRate),
                string.Format("Configuration: {0}", basic.Configuration),
                string.Format("Logging Interval: {0:D2}:{1:D2}:{2:D2}", basic.LoggingInterval0, basic.LoggingInterval1, basic.LoggingInterval2),
                string.Format("UTC Offset: {0} min", basic.UTCOffsetMins),
                string.Format("Active Channels: {0}", basic.ActiveChannelCount),
                string.Format("Logger Interval: {0} s", deviceParameters.ExtendedLoggerInfo.LoggingIntervalSeconds),
                string.Format("Logger Start Time: {0:yyyy-MM-dd HH:mm:ss}", ConvertTimeToDateTime(deviceParameters.LoggerInfo.LoggerStartTime)),
                string.Format("Logging Mode: {0}", deviceParameters.LoggerInfo.LoggingMode),
                string.Format("Host Setup Checksum: 0x{0:X4}", deviceParameters.HostSetup.Checksum),
                string.Format("Watchdog Time: {0} ms", deviceParameters.SystemConfigurationRecords.WatchdogTime)
            };

            for (int i = 0; i < deviceParameters.ChannelSetups.Count; i++)
            {
                DeviceSetupChannelRecord setup = deviceParameters.ChannelSetups[i];
                HostSetupChannelRecord host = deviceParameters.ChannelLoggingSetups[i];
                lines.Add(string.Format("Channel {0}: {1}, {2}, display table {3}:0x{4:X4}, offset table {5}:0x{6:X4}, calibration record {7}:0x{8:X4} ({9} bytes)",
                    setup.ChannelNumber, setup.ChannelHardwareType, setup.Configuration, setup.DisplayTableEEPROM, setup.DisplayTablePointer,
                    setup.OffsetTableEEPROM, setup.OffsetTablePointer, host.CalibrationRecordEEPROM, host.CalibrationRecordPointer, host.CalibrationRecordLength));
            }

            return lines;
        }

        /// <summary>
        /// Two decimal digits in one byte, tens in the high nibble: 42 gives 0x42.
        /// </summary>
        public byte ToBCD(int value)
        {
            return (byte)(((value / 10) << 4) | (value % 10));
        }

        public Mk8ChannelTypes ConvertCalibrationChannelsToMk8Channels(CalibrationChannelTypes channelType)
        {
            switch (channelType)
            {
                case CalibrationChannelTypes.Humidity:
                    return Mk8ChannelTypes.Humidity;
                case CalibrationChannelTypes.Thermistor:
                    return Mk8ChannelTypes.Thermistor;
                case CalibrationChannelTypes.PT100:
                    return Mk8ChannelTypes.Platinum;
                case CalibrationChannelTypes.Linear:
                    return Mk8ChannelTypes.Linear;
                case CalibrationChannelTypes.Lux:
                    return Mk8ChannelTypes.Lux;
                case CalibrationChannelTypes.Uv:
                    return Mk8ChannelTypes.UV;
                case CalibrationChannelTypes.PrecisionTc:
                    return Mk8ChannelTypes.Precision_TC_TypeT;
                case CalibrationChannelTypes.DiffPressure:
                    return Mk8ChannelTypes.Differential_Pressure;
                case CalibrationChannelTypes.Digital:
                    return Mk8ChannelTypes.Digital;
                case CalibrationChannelTypes.PrecusionKTc:
                    return Mk8ChannelTypes.Precision_TC_TypeK;
                case CalibrationChannelTypes.Filler1:
                    return Mk8ChannelTypes.FillerChannel;
                default:
                    return Mk8ChannelTypes.None;
            }
        }
    }
}
