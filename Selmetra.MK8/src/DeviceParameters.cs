using System;
using System.Collections.Generic;
using System.Text;

namespace Selmetra.MK8
{
    /// <summary>
    /// Every record decoded from the 1024-byte setup image and the FTDI user area. ChannelSetups
    /// and ChannelLoggingSetups are indexed by channel number, slot A then B of each page.
    /// </summary>
    public class DeviceParameters
    {
        public BasicDeviceSetup BasicDeviceSetup { get; set; }
        public ExtendedLoggerInfo ExtendedLoggerInfo { get; set; }
        public LoggerInfo LoggerInfo { get; set; }
        public HostSetup HostSetup { get; set; }
        public List<DeviceSetupChannelRecord> ChannelSetups { get; set; }
        public List<HostSetupChannelRecord> ChannelLoggingSetups { get; set; }
        public SystemConfigurationRecords SystemConfigurationRecords { get; set; }
    }

    /// <summary>
    /// Layout (48 bytes, little-endian): 0-15 serial number (ASCII, zero-padded), 16-17 transmit
    /// id, 18-19 transmit interval in watchdog periods, 20 alarm icon flash rate, 21-22
    /// configuration, 23-25 logging interval hours, minutes and seconds, 26-27 UTC offset in
    /// minutes (signed), 28 active channel count, 29-47 zero.
    /// </summary>
    public class BasicDeviceSetup
    {
        public string SerialNumber { get; set; }
        public ushort TransmitId { get; set; }
        /// <summary>
        /// Decoded from TransmitIntervalRaw by UpdateTransmitInterval; not stored itself.
        /// </summary>
        public Mk8TransmitInterval TransmitInterval { get; set; }
        public ushort TransmitIntervalRaw { get; set; }
        public Mk8AlarmFlashRate AlarmIconFlashRate { get; set; }
        public MK8Configuration Configuration { get; set; }
        public byte LoggingInterval0 { get; set; }
        public byte LoggingInterval1 { get; set; }
        public byte LoggingInterval2 { get; set; }
        public short UTCOffsetMins { get; set; }
        public byte ActiveChannelCount { get; set; }

        public void Deserialize(byte[] data)
        {
            SerialNumber = Encoding.ASCII.GetString(data, 0, 16).TrimEnd('\0');
            TransmitId = BitConverter.ToUInt16(data, 16);
            TransmitIntervalRaw = BitConverter.ToUInt16(data, 18);
            AlarmIconFlashRate = (Mk8AlarmFlashRate)data[20];
            Configuration = (MK8Configuration)BitConverter.ToUInt16(data, 21);
            LoggingInterval0 = data[23];
            LoggingInterval1 = data[24];
            LoggingInterval2 = data[25];
            UTCOffsetMins = BitConverter.ToInt16(data, 26);
            ActiveChannelCount = data[28];
        }

        public List<byte> Serialize(BasicDeviceSetup data)
        {
            List<byte> source = new List<byte>();
            byte[] serial = new byte[16];
            Encoding.ASCII.GetBytes(data.SerialNumber ?? "", 0, Math.Min(16, (data.SerialNumber ?? "").Length), serial, 0);
            source.AddRange(serial);
            source.AddRange(BitConverter.GetBytes(data.TransmitId));
            source.AddRange(BitConverter.GetBytes(data.TransmitIntervalRaw));
            source.Add((byte)data.AlarmIconFlashRate);
            source.AddRange(BitConverter.GetBytes((ushort)data.Configuration));
            source.Add(data.LoggingInterval0);
            source.Add(data.LoggingInterval1);
            source.Add(data.LoggingInterval2);
            source.AddRange(BitConverter.GetBytes(data.UTCOffsetMins));
            source.Add(data.ActiveChannelCount);
            while (source.Count < 48)
                source.Add(0);
            return source;
        }

        /// <summary>
        /// The device counts the transmit interval in watchdog periods: for example 59 periods of
        /// 1024 ms give 60.4 s, shown as TX_60_s.
        /// </summary>
        public void UpdateTransmitInterval(ushort transmitIntervalRaw, ushort watchdogTime)
        {
            TransmitInterval = (Mk8TransmitInterval)(int)Math.Round(transmitIntervalRaw * watchdogTime / 1000.0);
        }

        /// <summary>
        /// The inverse of UpdateTransmitInterval: 60 s with a 1024 ms watchdog gives 59 periods.
        /// </summary>
        public void UpdateTransmitIntervalRaw(Mk8TransmitInterval transmitInterval, ushort watchdogTime)
        {
            TransmitIntervalRaw = (ushort)Math.Round((int)transmitInterval * 1000.0 / watchdogTime);
        }

        public float GetLoggingIntervalSeconds(byte hours, byte minutes, byte seconds)
        {
            return (hours * 60 * 60) + (minutes * 60) + seconds;
        }
    }

    /// <summary>
    /// Layout (16 bytes, little-endian): 0-3 logging interval in seconds, 4-15 zero. The device
    /// reads the interval from here, so Write refreshes it from the basic setup.
    /// </summary>
    public class ExtendedLoggerInfo
    {
        public uint LoggingIntervalSeconds { get; set; }

        public void Deserialize(byte[] data)
        {
            LoggingIntervalSeconds = BitConverter.ToUInt32(data, 0);
        }

        public List<byte> Write(ExtendedLoggerInfo data, BasicDeviceSetup basicDeviceSetup)
        {
            data.LoggingIntervalSeconds = (uint)basicDeviceSetup.GetLoggingIntervalSeconds(basicDeviceSetup.LoggingInterval0, basicDeviceSetup.LoggingInterval1, basicDeviceSetup.LoggingInterval2);

            List<byte> source = new List<byte>();
            source.AddRange(BitConverter.GetBytes(data.LoggingIntervalSeconds));
            while (source.Count < 16)
                source.Add(0);
            return source;
        }
    }

    /// <summary>
    /// Layout (32 bytes, little-endian): 0-3 logger start time (see
    /// SelmetraDataHandler.ConvertStartTime, 0 when not started), 4 logging mode, 5-31 zero.
    /// </summary>
    public class LoggerInfo
    {
        public uint LoggerStartTime { get; set; }
        public byte LoggingMode { get; set; }

        public void Deserialize(byte[] data)
        {
            LoggerStartTime = BitConverter.ToUInt32(data, 0);
            LoggingMode = data[4];
        }

        public List<byte> Serialize(LoggerInfo data)
        {
            List<byte> source = new List<byte>();
            source.AddRange(BitConverter.GetBytes(data.LoggerStartTime));
            source.Add(data.LoggingMode);
            while (source.Count < 32)
                source.Add(0);
            return source;
        }
    }

    /// <summary>
    /// Layout (32 bytes, little-endian): 0-1 checksum (see
    /// SelmetraDataHandler.CalculateHostSetupChecksum), 2-31 zero.
    /// </summary>
    public class HostSetup
    {
        public ushort Checksum { get; set; }

        public void Deserialize(byte[] data)
        {
            Checksum = BitConverter.ToUInt16(data, 0);
        }

        public List<byte> Serialize(HostSetup data)
        {
            List<byte> source = new List<byte>();
            source.AddRange(BitConverter.GetBytes(data.Checksum));
            while (source.Count < 32)
                source.Add(0);
            return source;
        }
    }

    /// <summary>
    /// The FTDI user area (128 bytes). Layout: 0-1 watchdog period in milliseconds
    /// (little-endian), 2-127 unused.
    /// </summary>
    public class SystemConfigurationRecords
    {
        public ushort WatchdogTime { get; set; }

        /// <summary>
        /// A failed read passes null here (see SelmetraData.GetUserArea); the records then stay
        /// at their defaults.
        /// </summary>
        public void Deserialize(byte[] data)
        {
            if (data == null)
            {
                return;
            }

            WatchdogTime = BitConverter.ToUInt16(data, 0);
        }
    }
}
