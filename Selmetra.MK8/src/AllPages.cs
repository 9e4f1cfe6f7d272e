using System;
using System.Collections.Generic;

namespace Selmetra.MK8
{
    /// <summary>
    /// The setup image at EEPROM 0, pointer 0: a 128-byte settings page, then 128-byte channel
    /// pages of two channels each. The full image is 1024 bytes (seven channel pages); its first
    /// 640 bytes hold the first four.
    /// </summary>
    public class AllPages
    {
        private const int PageSize = 128;

        public SettingPages SettingPages { get; set; }
        public List<ChannelPage> ChannelPages { get; set; }

        /// <summary>
        /// data holds 640 or 1024 bytes: bytes 0-127 the settings page, then one channel page for
        /// each further 128 bytes.
        /// </summary>
        public void Deserialize(byte[] data)
        {
            SettingPages = new SettingPages();
            SettingPages.Deserialize(SelmetraDataHandler.GetSubArray(data, 0, PageSize));

            ChannelPages = new List<ChannelPage>();
            for (int pointer = PageSize; pointer + PageSize <= data.Length; pointer += PageSize)
            {
                ChannelPage channelPage = new ChannelPage();
                channelPage.Deserialize(SelmetraDataHandler.GetSubArray(data, pointer, PageSize));
                ChannelPages.Add(channelPage);
            }
        }

        /// <summary>
        /// Fills the pages from parameters already decoded: channels 2n and 2n+1 make up channel
        /// page n.
        /// </summary>
        public void Serialize(DeviceParameters deviceParameters)
        {
            SettingPages = new SettingPages
            {
                BasicDeviceSetup = deviceParameters.BasicDeviceSetup,
                ExtendedLoggerInfo = deviceParameters.ExtendedLoggerInfo,
                LoggerInfo = deviceParameters.LoggerInfo,
                HostSetup = deviceParameters.HostSetup
            };

            ChannelPages = new List<ChannelPage>();
            for (int i = 0; i + 1 < deviceParameters.ChannelSetups.Count; i += 2)
            {
                ChannelPages.Add(new ChannelPage
                {
                    SetupA = deviceParameters.ChannelSetups[i],
                    SetupB = deviceParameters.ChannelSetups[i + 1],
                    HostA = deviceParameters.ChannelLoggingSetups[i],
                    HostB = deviceParameters.ChannelLoggingSetups[i + 1]
                });
            }
        }
    }

    /// <summary>
    /// Page 0 of the setup image. Layout (128 bytes): 0-47 basic device setup, 48-63 extended
    /// logger info, 64-95 logger info, 96-127 host setup; SyncData writes the blocks in this
    /// order.
    /// </summary>
    public class SettingPages
    {
        public BasicDeviceSetup BasicDeviceSetup { get; set; }
        public ExtendedLoggerInfo ExtendedLoggerInfo { get; set; }
        public LoggerInfo LoggerInfo { get; set; }
        public HostSetup HostSetup { get; set; }

        public void Deserialize(byte[] page)
        {
            BasicDeviceSetup = new BasicDeviceSetup();
            BasicDeviceSetup.Deserialize(SelmetraDataHandler.GetSubArray(page, 0, 48));
            ExtendedLoggerInfo = new ExtendedLoggerInfo();
            ExtendedLoggerInfo.Deserialize(SelmetraDataHandler.GetSubArray(page, 48, 16));
            LoggerInfo = new LoggerInfo();
            LoggerInfo.Deserialize(SelmetraDataHandler.GetSubArray(page, 64, 32));
            HostSetup = new HostSetup();
            HostSetup.Deserialize(SelmetraDataHandler.GetSubArray(page, 96, 32));
        }
    }

    /// <summary>
    /// One 128-byte channel page: 0-31 setup record A, 32-63 setup record B, 64-95 host record A,
    /// 96-127 host record B.
    /// </summary>
    public class ChannelPage
    {
        public DeviceSetupChannelRecord SetupA { get; set; }
        public DeviceSetupChannelRecord SetupB { get; set; }
        public HostSetupChannelRecord HostA { get; set; }
        public HostSetupChannelRecord HostB { get; set; }

        public void Deserialize(byte[] page)
        {
            SetupA = new DeviceSetupChannelRecord();
            SetupA.Deserialize(SelmetraDataHandler.GetSubArray(page, 0, 32));
            SetupB = new DeviceSetupChannelRecord();
            SetupB.Deserialize(SelmetraDataHandler.GetSubArray(page, 32, 32));
            HostA = new HostSetupChannelRecord();
            HostA.Deserialize(SelmetraDataHandler.GetSubArray(page, 64, 32));
            HostB = new HostSetupChannelRecord();
            HostB.Deserialize(SelmetraDataHandler.GetSubArray(page, 96, 32));
        }

        public List<byte> Serialize(ChannelPage page)
        {
            List<byte> source = new List<byte>();
            source.AddRange(page.SetupA.Serialize(page.SetupA));
            source.AddRange(page.SetupB.Serialize(page.SetupB));
            source.AddRange(page.HostA.Serialize(page.HostA));
            source.AddRange(page.HostB.Serialize(page.HostB));
            return source;
        }
    }

    /// <summary>
    /// How the device measures and shows one channel. Layout (32 bytes, little-endian): 0 channel
    /// number, 1 hardware type, 2 configuration, 3 display table EEPROM, 4-5 display table
    /// pointer, 6 offset table EEPROM, 7-8 offset table pointer, 9-31 zero.
    /// </summary>
    public class DeviceSetupChannelRecord
    {
        public byte ChannelNumber { get; set; }
        public Mk8ChannelTypes ChannelHardwareType { get; set; }
        public ChannelConfiguration Configuration { get; set; }
        public byte DisplayTableEEPROM { get; set; }
        public ushort DisplayTablePointer { get; set; }
        public byte OffsetTableEEPROM { get; set; }
        public ushort OffsetTablePointer { get; set; }

        public void Deserialize(byte[] data)
        {
            ChannelNumber = data[0];
            ChannelHardwareType = (Mk8ChannelTypes)data[1];
            Configuration = (ChannelConfiguration)data[2];
            DisplayTableEEPROM = data[3];
            DisplayTablePointer = BitConverter.ToUInt16(data, 4);
            OffsetTableEEPROM = data[6];
            OffsetTablePointer = BitConverter.ToUInt16(data, 7);
        }

        public List<byte> Serialize(DeviceSetupChannelRecord data)
        {
            List<byte> source = new List<byte>();
            source.Add(data.ChannelNumber);
            source.Add((byte)data.ChannelHardwareType);
            source.Add((byte)data.Configuration);
            source.Add(data.DisplayTableEEPROM);
            source.AddRange(BitConverter.GetBytes(data.DisplayTablePointer));
            source.Add(data.OffsetTableEEPROM);
            source.AddRange(BitConverter.GetBytes(data.OffsetTablePointer));
            while (source.Count < 32)
                source.Add(0);
            return source;
        }
    }

    /// <summary>
    /// Where the host keeps one channel's calibration record. Layout (32 bytes, little-endian):
    /// 0 calibration record EEPROM, 1-2 calibration record pointer, 3-4 calibration record length
    /// in bytes, 5-31 zero.
    /// </summary>
    public class HostSetupChannelRecord
    {
        public byte CalibrationRecordEEPROM { get; set; }
        public ushort CalibrationRecordPointer { get; set; }
        public ushort CalibrationRecordLength { get; set; }

        public void Deserialize(byte[] data)
        {
            CalibrationRecordEEPROM = data[0];
            CalibrationRecordPointer = BitConverter.ToUInt16(data, 1);
            CalibrationRecordLength = BitConverter.ToUInt16(data, 3);
        }

        public List<byte> Serialize(HostSetupChannelRecord data)
        {
            List<byte> source = new List<byte>();
            source.Add(data.CalibrationRecordEEPROM);
            source.AddRange(BitConverter.GetBytes(data.CalibrationRecordPointer));
            source.AddRange(BitConverter.GetBytes(data.CalibrationRecordLength));
            while (source.Count < 32)
                source.Add(0);
            return source;
        }
    }
}
