/*
 * Maps the user-editable sync settings to and from a DeviceParameters object and builds the
 * configuration bytes sent to the device. Deserialize first rebuilds the transmit interval from
 * its raw value, then copies fields and configuration flags out and keeps the DeviceParameters.
 * Serialize writes the settings back through that kept DeviceParameters and recomputes the raw
 * interval and the host setup checksum. It then joins the serialized basic setup, extended logger
 * info, logger info and host setup, so DeviceParameters must be set, as Deserialize does, before
 * Serialize runs.
 */
using System.Collections.Generic;
using static System.Linq.Enumerable;

namespace Selmetra.MK8
{
    public class SyncData
    {
        /// <summary>
        /// Read Only, tests connection on serial with device
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// Unsigned 16 bit, selectable 3456 - 65535
        /// </summary>
        public int TransmitId { get; set; }
        /// <summary>
        /// Interval module will iterate when not in alarm
        /// </summary>
        public Mk8TransmitInterval TransmitInterval { get; set; }
        /// <summary>
        /// Flash rate of OLED alarm icon
        /// </summary>
        public Mk8AlarmFlashRate AlarmIconFlashRate { get; set; }
        /// <summary>
        /// Enables calibration rate to run on module
        /// </summary>
        public bool CalibrationMode { get; set; }
        /// <summary>
        /// Enables RF transmissions whilst module attached to USB stick
        /// </summary>
        public bool TxInCalibrationMode { get; set; }
        /// <summary>
        /// Enables elapsed time mode, after which WakePoints will be ignored if LoggingEnabled is true
        /// </summary>
        public bool LoggingEnabled { get; set; }
        /// <summary>
        /// Elapsed time before WakePoints are ignored if LoggingEnabled is true
        /// </summary>
        public int LoggingInterval { get; set; }
        /// <summary>
        /// current offset from UTC for clock.h (value)
        /// </summary>
        public int UTCOffsetMins { get; set; }

        public DeviceParameters DeviceParameters { get; set; }

        public void Deserialize(DeviceParameters deviceParameters)
        {
            // Must run before TransmitInterval is read below, which uses the interval rebuilt from
            // TransmitIntervalRaw and the watchdog time.
            deviceParameters.BasicDeviceSetup.UpdateTransmitInterval(deviceParameters.BasicDeviceSetup.TransmitIntervalRaw, deviceParameters.SystemConfigurationRecords.WatchdogTime);
            SerialNumber = deviceParameters.BasicDeviceSetup.SerialNumber;
            TransmitId = deviceParameters.BasicDeviceSetup.TransmitId;
            // The device value is snapped to the nearest Mk8TransmitInterval member, so an
            // interval that is not in the enum is written back as that member on the next
            // Serialize.
            TransmitInterval = (Mk8TransmitInterval)SelmetraDataHandler.GetNearestEnumValue<Mk8TransmitInterval>((int)deviceParameters.BasicDeviceSetup.TransmitInterval);
            AlarmIconFlashRate = deviceParameters.BasicDeviceSetup.AlarmIconFlashRate;
            CalibrationMode = (deviceParameters.BasicDeviceSetup.Configuration & MK8Configuration.UsbCalibrationMode) != 0;
            // The device stores a disable bit, so TxInCalibrationMode is true when that bit is
            // clear.
            TxInCalibrationMode = (deviceParameters.BasicDeviceSetup.Configuration & MK8Configuration.UsbCalibrationDisableTx) == 0;
            LoggingEnabled = (deviceParameters.BasicDeviceSetup.Configuration & MK8Configuration.UsbIsLogger) != 0;
            // The three bytes of hours, minutes and seconds become seconds: 1, 30 and 15 give
            // 5415.
            LoggingInterval = (deviceParameters.BasicDeviceSetup.LoggingInterval0 * 60 * 60) + (deviceParameters.BasicDeviceSetup.LoggingInterval1 * 60) + deviceParameters.BasicDeviceSetup.LoggingInterval2;
            UTCOffsetMins = deviceParameters.BasicDeviceSetup.UTCOffsetMins;
            DeviceParameters = deviceParameters;
        }

        /// <summary>
        /// Serializes to binary which can be transmitted to SetupDevice
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public List<byte> Serialize(SyncData data)
        {
            List<byte> currentConfiguration = new List<byte>();
            var device = data.DeviceParameters;
            device.BasicDeviceSetup.TransmitId = (ushort)data.TransmitId;
            device.BasicDeviceSetup.TransmitInterval = data.TransmitInterval;
            device.BasicDeviceSetup.AlarmIconFlashRate = data.AlarmIconFlashRate;
            // The seconds are split back into the three bytes: 5415 gives 1 hour, 30 minutes and
            // 15 seconds.
            var hours = LoggingInterval / 60 / 60;
            var minutes = (LoggingInterval - (hours * (60 * 60))) / 60;
            var seconds = LoggingInterval - (hours * (60 * 60)) - (minutes * 60);
            device.BasicDeviceSetup.LoggingInterval0 = (byte)hours;
            device.BasicDeviceSetup.LoggingInterval1 = (byte)minutes;
            device.BasicDeviceSetup.LoggingInterval2 = (byte)seconds;
            // Each flag is set or cleared on its own, so the other Configuration bits are kept.
            if (data.CalibrationMode)
            {
                device.BasicDeviceSetup.Configuration |= MK8Configuration.UsbCalibrationMode;
            }
            else
            {
                device.BasicDeviceSetup.Configuration &= ~MK8Configuration.UsbCalibrationMode;
            }
            // Inverted as in Deserialize: allowing transmit clears the disable bit.
            if (data.TxInCalibrationMode)
            {
                device.BasicDeviceSetup.Configuration &= ~MK8Configuration.UsbCalibrationDisableTx;
            }
            else
            {
                device.BasicDeviceSetup.Configuration |= MK8Configuration.UsbCalibrationDisableTx;
            }
            if (data.LoggingEnabled)
            {
                device.BasicDeviceSetup.Configuration |= MK8Configuration.UsbIsLogger;
            }
            else
            {
                device.BasicDeviceSetup.Configuration &= ~MK8Configuration.UsbIsLogger;
            }
            // Recomputes the raw interval from the chosen TransmitInterval and the watchdog time,
            // the reverse of the first step of Deserialize.
            device.BasicDeviceSetup.UpdateTransmitIntervalRaw(device.BasicDeviceSetup.TransmitInterval, device.SystemConfigurationRecords.WatchdogTime);
            device.BasicDeviceSetup.UTCOffsetMins = (short)data.UTCOffsetMins;
            // The checksum is taken after every field above is set and before anything is
            // serialized; a change made to these setups after this line would not be covered by
            // it.
            device.HostSetup.Checksum = (ushort)SelmetraDataHandler.CalculateHostSetupChecksum(device.BasicDeviceSetup, device.ExtendedLoggerInfo, device.HostSetup, device.ChannelSetups, device.ChannelLoggingSetups);
            // The output order is basic setup, extended logger info, logger info, then host setup;
            // ExtendedLoggerInfo.Write also takes the basic setup.
            currentConfiguration.AddRange(device.BasicDeviceSetup.Serialize(device.BasicDeviceSetup));
            currentConfiguration.AddRange(device.ExtendedLoggerInfo.Write(device.ExtendedLoggerInfo, device.BasicDeviceSetup));
            currentConfiguration.AddRange(device.LoggerInfo.Serialize(device.LoggerInfo));
            currentConfiguration.AddRange(device.HostSetup.Serialize(device.HostSetup));
            return currentConfiguration;
        }
    }
}
