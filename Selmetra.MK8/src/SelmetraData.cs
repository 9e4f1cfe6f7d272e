/*
 * Wraps each operation on a connected MK8 unit in an async method that returns an MK8Result, which
 * pairs a value with an IsValid flag. Most methods create a fresh MK8 task object and call its
 * DoTask with the serial number and any argument bytes. When the task's result is valid they copy
 * its Result; otherwise they return false or null with IsValid false. Flash reads and writes start
 * with a five-byte header: EEPROM number, pointer MSB and LSB, then length MSB and LSB. Reads give
 * the length in bytes and writes give it in 128-byte pages. Many methods first read the 1024-byte
 * block at EEPROM 0, pointer 0 and decode it as AllPages, whose channel records say where each
 * channel's calibration, display and offset tables live. Calibration writers use those locations
 * and pad partial pages with bytes read back from the device. The class holds no fields, so calls
 * share nothing but the device itself.
 */
using IMC.ATE.MKVIIIConnection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Selmetra.MK8
{
    #region Selmetra Data

    /// <summary>
    /// Stateless entry point for device operations: every method builds its own task objects and
    /// handlers per call, so instances can be created freely and calls do not depend on each other
    /// except through what they leave on the device.
    /// </summary>
    public class SelmetraData
    {
        /// <summary>
        /// Determines whether the connected device is an MK8 (is connected and of the correct device type).
        /// </summary>
        /// <returns></returns>
        public async Task<MK8Result<string>> GetConnectedDeviceSN()
        {
            // The using block disposes the connection once listing is done, including on the early
            // return of a matching serial number from inside the block.
            using (MKVIIIBoardConnection usbUartConnection = new MKVIIIBoardConnection())
            {
                var deviceList = await usbUartConnection.ListDevices();
                // An empty device list falls straight through to the invalid result below, as does
                // a list with no matching entry.
                if (deviceList.Count() > 0)
                {
                    // Picks the first listed device whose Description equals the fixed string
                    // exactly; if several match, only the first one's serial number is reported
                    // and the rest are ignored.
                    IMC.ATE.UartConnection.UsbDevice mk8AtDevice = deviceList.Where(w => w.Description == "Selmetra USB").FirstOrDefault();
                    if (mk8AtDevice != null)
                    {
                        return new MK8Result<string> { Result = mk8AtDevice.SerialNumber, IsValid = true };
                    }
                }
            }

            // Reached when no devices are listed or none has the expected description; Result is
            // null and IsValid false.
            return new MK8Result<string> { Result = null, IsValid = false };
        }

        /// <summary>
        /// Returns the task's MK8Result as it comes, without the copy-on-valid repackaging most
        /// other methods do, so an invalid result keeps whatever Result the task set.
        /// </summary>
        public async Task<MK8Result<int[]>> GetCurrentValue(string serialNumber)
        {
            MK8GetCurrentValue mk8GetCurrentValue = new MK8GetCurrentValue();
            return await mk8GetCurrentValue.DoTask(serialNumber);
        }

        /// <summary>
        /// Decoded counterpart of GetFrequencyRaw; both return the task's result unchanged. The
        /// decoded Moduledata is what SetFrequency needs as its current state.
        /// </summary>
        public async Task<MK8Result<Moduledata>> GetFrequency(string serialNumber)
        {
            MK8GetFrequency mk8GetFrequency = new MK8GetFrequency();
            return await mk8GetFrequency.DoTask(serialNumber);
        }

        public async Task<MK8Result<byte[]>> GetFrequencyRaw(string serialNumber)
        {
            MK8GetFrequencyRaw mk8GetFrequencyRaw = new MK8GetFrequencyRaw();
            return await mk8GetFrequencyRaw.DoTask(serialNumber);
        }

        /// <summary>
        /// Convenience overload that reads the current module data first, because the new radio
        /// data is computed from both the current and the selected settings. If that read fails
        /// nothing is written and the result is false with IsValid false.
        /// </summary>
        public async Task<MK8Result<bool>> SetFrequency(string serialNumber, Tuningdata selectedFrequencyData, bool turnCarrierOn = false)
        {
            MK8Result<bool> returnValue = new MK8Result<bool>();

            //get current data
            MK8Result<Moduledata> GetFrequencyResult = await GetFrequency(serialNumber);
            if (GetFrequencyResult.IsValid)
            {
                returnValue = await SetFrequency(serialNumber, GetFrequencyResult.Result, selectedFrequencyData, turnCarrierOn);
            }
            else
            {
                returnValue.Result = false;
                returnValue.IsValid = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Overload for callers that already hold the current Moduledata, saving one device read;
        /// the new radio bytes are built here and sent as a single MK8SetFrequency call.
        /// </summary>
        public async Task<MK8Result<bool>> SetFrequency(string serialNumber, Moduledata currentFrequencyData, Tuningdata selectedFrequencyData, bool turnCarrierOn = false)
        {
            MK8SetFrequency mk8SetFrequency = new MK8SetFrequency();
            SelmetraDataHandler dataHandler = new SelmetraDataHandler();

            // The carrier flag is not sent on its own: it is folded into the radio data as the
            // matchCount argument, 2 when turnCarrierOn is true and 0 otherwise.
            int matchCount = turnCarrierOn ? 2 : 0;
            byte[] newRadiodata = dataHandler.CalculateNewRadioData(selectedFrequencyData, currentFrequencyData, matchCount);

            MK8Result<bool> result = await mk8SetFrequency.DoTask(serialNumber, newRadiodata);
            if (result.IsValid)
            {
                // Only IsValid is checked; the device's own true or false is passed through as
                // Result.
                return new MK8Result<bool> { Result = result.Result, IsValid = true };
            }

            return new MK8Result<bool> { Result = false, IsValid = false };
        }

        /// <summary>
        /// Unlike SetFrequency, no current state is read: the radio data comes from resetData alone
        /// and is sent through the same MK8SetFrequency task.
        /// </summary>
        public async Task<MK8Result<bool>> ResetFrequency(string serialNumber, Tuningdata resetData)
        {
            MK8SetFrequency mk8SetFrequency = new MK8SetFrequency();
            SelmetraDataHandler dataHandler = new SelmetraDataHandler();

            byte[] newRadiodata = dataHandler.CreateNewResetRadioData(resetData);

            MK8Result<bool> result = await mk8SetFrequency.DoTask(serialNumber, newRadiodata);
            if (result.IsValid)
            {
                return new MK8Result<bool> { Result = result.Result, IsValid = true };
            }

            return new MK8Result<bool> { Result = false, IsValid = false };
        }

        /// <summary>
        /// Copies the version string on a valid read; any failure yields a null Result.
        /// </summary>
        public async Task<MK8Result<string>> GetVersion(string serialNumber)
        {
            MK8GetVersion mk8GetVersion = new MK8GetVersion();
            MK8Result<string> result = await mk8GetVersion.DoTask(serialNumber);

            if (result.IsValid)
            {
                return new MK8Result<string> { Result = result.Result, IsValid = true };
            }

            return new MK8Result<string> { Result = null, IsValid = false };
        }

        public async Task<MK8Result<List<string>>> GetDeviceParameters(string serialNumber)
        {
            MK8ReadFromFlash mk8ReadFromFlash = new MK8ReadFromFlash();
            // Header for a 1024-byte read: EEPROM 0, pointer 0x0000, length bytes 0x04,0x00 =
            // 0x0400 = 1024. The same five bytes are used by every method here that needs the full
            // setup block.
            byte[] readArgs = new byte[] { 00, 00, 0, 04, 00 };
            MK8Result<byte[]> flashData = await mk8ReadFromFlash.DoTask(serialNumber, readArgs);

            MK8ReadFromFtdiUserArea mk8ReadFromFtdiUser = new MK8ReadFromFtdiUserArea();
            MK8Result<byte[]> ftdiData = await mk8ReadFromFtdiUser.DoTask(serialNumber);

            // Both reads are issued even if the first fails, and both must be valid before the
            // parameters are built; either failure gives a null Result.
            if (flashData.IsValid && ftdiData.IsValid)
            {
                SelmetraDataHandler dataHandler = new SelmetraDataHandler();
                List<string> deviceParameters = dataHandler.GenerateDeviceParameters(flashData.Result, ftdiData.Result);
                return new MK8Result<List<string>> { Result = deviceParameters, IsValid = true };
            }

            return new MK8Result<List<string>> { Result = null, IsValid = false };
        }

        public async Task<MK8Result<PT100Gain>> GetPT100Gain(string serialNumber)
        {
            MK8GetPT100Gain mk8GetPT100Gain = new MK8GetPT100Gain();
            MK8Result<PT100Gain> result = await mk8GetPT100Gain.DoTask(serialNumber);

            if (result.IsValid)
            {
                return new MK8Result<PT100Gain> { Result = result.Result, IsValid = true };
            }

            return new MK8Result<PT100Gain> { Result = null, IsValid = false };
        }

        public async Task<MK8Result<bool>> SetPT100Gain(string serialNumber, PT100Gain pt100Gain)
        {
            MK8SetPT100Gain mk8SetPT100Gain = new MK8SetPT100Gain();
            // PT100Gain turns itself into the argument bytes, with the instance passed to its own
            // Serialize; no header is added here.
            byte[] args = pt100Gain.Serialize(pt100Gain);
            MK8Result<bool> result = await mk8SetPT100Gain.DoTask(serialNumber, args);

            if (result.IsValid)
            {
                return new MK8Result<bool> { Result = result.Result, IsValid = true };
            }

            return new MK8Result<bool> { Result = false, IsValid = false };
        }

        public async Task<MK8Result<AllPages>> GetLoggingSetup(string serialNumber)
        {
            MK8ReadFromFlash mk8ReadFromFlash = new MK8ReadFromFlash();
            byte[] readArgs = new byte[] { 00, 00, 0, 04, 00 };
            // Reads the full 1024-byte setup block; only its first 640 bytes are decoded below.
            MK8Result<byte[]> flashData = await mk8ReadFromFlash.DoTask(serialNumber, readArgs);

            if (flashData.IsValid)
            {
                AllPages allPages = new AllPages();
                // AllPages is built from bytes 0 to 639 of the block; the remaining 384 bytes are
                // not used by this method.
                allPages.Deserialize(SelmetraDataHandler.GetSubArray(flashData.Result, 0, 640));

                return new MK8Result<AllPages> { Result = allPages, IsValid = true };
            }

            return new MK8Result<AllPages> { Result = null, IsValid = false };
        }

        public async Task<MK8Result<bool>> TurnOffCarrier(string serialNumber)
        {
            MK8TurnOffCarrier mk8TurnOffCarrier = new MK8TurnOffCarrier();
            // The carrier commands take no argument bytes, so null is passed as the argument
            // array; TurnOnCarrier below does the same.
            MK8Result<bool> result = await mk8TurnOffCarrier.DoTask(serialNumber, null);

            if (result.IsValid)
            {
                return new MK8Result<bool> { Result = result.Result, IsValid = true };
            }

            return new MK8Result<bool> { Result = false, IsValid = false };
        }

        public async Task<MK8Result<bool>> TurnOnCarrier(string serialNumber)
        {
            MK8TurnOnCarrier mk8TurnOnCarrier = new MK8TurnOnCarrier();
            MK8Result<bool> result = await mk8TurnOnCarrier.DoTask(serialNumber, null);

            if (result.IsValid)
            {
                return new MK8Result<bool> { Result = result.Result, IsValid = true };
            }

            return new MK8Result<bool> { Result = false, IsValid = false };
        }

        /// <summary>
        /// Writes one serialized ChannelPage to flash at the given EEPROM and pointer. The caller
        /// chooses the location; no layout read is done here to check it.
        /// </summary>
        public async Task<MK8Result<bool>> SetAlarmValues(string serialNumber, int pointer, int eeprom, ChannelPage channelPages, IProgress<int> progress = null)
        {
            MK8WriteToFlash mk8WriteToFlash = new MK8WriteToFlash();

            //create args
            List<byte> args = new List<byte>();

            // Write header with a length of one 128-byte page. For example, pointer 0x1A80 gives
            // MSB 0x1A and LSB 0x80. The eeprom value and pointer are truncated to a byte and 16
            // bits respectively.
            args.AddRange(new byte[] { (byte)eeprom, //EEPROM
                                       (byte)((pointer & 0xFF00) >> 8),   //Pointer MSB
                                       (byte)(pointer & 0xFF),   //Pointer LSB
                                       0, //Length MSB
                                       1});//Length LSB

            // The page's bytes follow the five-byte header in the same array, so the write task
            // receives header and payload together.
            args.AddRange(channelPages.Serialize(channelPages));

            MK8Result<bool> writeResult = await mk8WriteToFlash.DoTask(serialNumber, args.ToArray(), progress);

            if (writeResult.IsValid)
            {
                return new MK8Result<bool> { Result = writeResult.Result, IsValid = true };
            }

            return new MK8Result<bool> { Result = false, IsValid = false };
        }

        public async Task<MK8Result<CurrentClampConfiguration>> GetCurrentClampConfiguration(string serialNumber)
        {
            MK8GetCurrentClampConfig mk8GetCurrentClampConfig = new MK8GetCurrentClampConfig();

            // The clamp configuration arrives as raw bytes and is decoded only when the read is
            // valid.
            MK8Result<byte[]> deviceCurrentClampData = await mk8GetCurrentClampConfig.DoTask(serialNumber);

            if (deviceCurrentClampData.IsValid)
            {
                CurrentClampConfiguration currentClampConfiguration = new CurrentClampConfiguration();
                currentClampConfiguration.Deserialize(deviceCurrentClampData.Result);
                return new MK8Result<CurrentClampConfiguration> { Result = currentClampConfiguration, IsValid = true };
            }

            return new MK8Result<CurrentClampConfiguration> { Result = null, IsValid = false };
        }

        public async Task<MK8Result<bool>> SetCurrentClampConfiguration(string serialNumber, CurrentClampConfiguration ccConfig)
        {
            MK8SetCurrentClampConfig mk8SetCurrentClampConfig = new MK8SetCurrentClampConfig();

            // The configuration serializes itself to a byte list, which is sent as the whole
            // argument array.
            List<byte> configData = ccConfig.Serialize(ccConfig);

            MK8Result<bool> setCCConfigResult = await mk8SetCurrentClampConfig.DoTask(serialNumber, configData.ToArray());

            if (setCCConfigResult.IsValid)
            {
                return new MK8Result<bool> { Result = setCCConfigResult.Result, IsValid = true };
            }

            return new MK8Result<bool> { Result = false, IsValid = false };
        }

        /// <summary>
        /// Light indicator setup is passed through as raw bytes in both directions; callers decode
        /// the result and build the argument bytes for SetLightIndicatorSetup themselves.
        /// </summary>
        public async Task<MK8Result<byte[]>> GetLightIndicatorSetup(string serial)
        {
            MK8GetLightIndicatorSetup mk8GetLightIndicatorSetup = new MK8GetLightIndicatorSetup();
            MK8Result<byte[]> deviceLightIndicatorData = await mk8GetLightIndicatorSetup.DoTask(serial);

            if (deviceLightIndicatorData.IsValid)
            {
                return new MK8Result<byte[]> { Result = deviceLightIndicatorData.Result, IsValid = true };
            }

            return new MK8Result<byte[]> { Result = null, IsValid = false };
        }

        public async Task<MK8Result<bool>> SetLightIndicatorSetup(string serial, byte[] args)
        {
            MK8SetLightIndicatorSetup mk8SetLightIndicatorSetup = new MK8SetLightIndicatorSetup();
            MK8Result<bool> deviceLightIndicatorData = await mk8SetLightIndicatorSetup.DoTask(serial, args);

            if (deviceLightIndicatorData.IsValid)
            {
                return new MK8Result<bool> { Result = deviceLightIndicatorData.Result, IsValid = true };
            }

            return new MK8Result<bool> { Result = false, IsValid = false };
        }

        public async Task<MK8Result<SyncData>> GetSyncData(string serialNumber)
        {
            MK8ReadFromFtdiUserArea mk8ReadFromFtdiUser = new MK8ReadFromFtdiUserArea();
            // The user-area read is issued first here; both it and the flash read below always run
            // before validity is checked.
            MK8Result<byte[]> ftdiData = await mk8ReadFromFtdiUser.DoTask(serialNumber);

            MK8ReadFromFlash mk8ReadFromFlash = new MK8ReadFromFlash();
            byte[] readArgs = new byte[] { 00, 00, 0, 04, 00 };
            MK8Result<byte[]> flashData = await mk8ReadFromFlash.DoTask(serialNumber, readArgs);

            // Besides validity, exact sizes are required: 1024 flash bytes and 128 user-area
            // bytes. A valid but shorter read, for example 512 flash bytes, is rejected as
            // invalid.
            if (flashData.IsValid && flashData.Result.Length == 1024 && ftdiData.IsValid && ftdiData.Result.Length == 128)
            {
                SyncData syncData = new SyncData();
                // The two raw blocks are merged by ProcessDeviceParameters and the merged bytes
                // decoded into SyncData.
                syncData.Deserialize(SelmetraDataHandler.ProcessDeviceParameters(flashData.Result, ftdiData.Result));

                return new MK8Result<SyncData> { Result = syncData, IsValid = true };
            }

            return new MK8Result<SyncData> { Result = null, IsValid = false };
        }

        public async Task<MK8Result<bool>> SetSyncData(string serialNumber, SyncData syncData)
        {
            // UTCOffsetMins is replaced with this machine's local offset at the moment of the
            // call, in minutes, whatever the caller set. For example, a zone 5 hours 30 minutes
            // ahead of UTC gives 330.
            syncData.UTCOffsetMins = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes;

            MK8WritePage mk8WritePage = new MK8WritePage();
            // The serialized SyncData is the complete argument for MK8WritePage; no EEPROM and
            // pointer header is built here, unlike the flash writes.
            List<byte> setArgs = syncData.Serialize(syncData);
            MK8Result<bool> writePageResult = await mk8WritePage.DoTask(serialNumber, setArgs.ToArray());

            if (writePageResult.IsValid)
            {
                return new MK8Result<bool> { Result = writePageResult.Result, IsValid = true };
            }

            return new MK8Result<bool> { Result = false, IsValid = false };
        }

        /// <summary>
        /// Reads the setup block, decodes its first 640 bytes as the page layout, then delegates to
        /// the AllPages overload. A null, invalid or non-1024-byte read returns invalid without any
        /// calibration read.
        /// </summary>
        public async Task<MK8Result<ChannelCalibrationData>> GetCalibration(string serialNumber, Mk8ChannelTypes channelType, int channelNumber)
        {
            AllPages allPages = new AllPages();
            MK8ReadFromFlash mk8ReadFromFlash = new MK8ReadFromFlash();
            byte[] readArgs = new byte[] { 00, 00, 0, 04, 00 };
            MK8Result<byte[]> flashData = await mk8ReadFromFlash.DoTask(serialNumber, readArgs);

            if (flashData != null && flashData.IsValid && flashData.Result.Length == 1024)
            {
                allPages.Deserialize(SelmetraDataHandler.GetSubArray(flashData.Result, 0, 640));

                return await GetCalibration(serialNumber, channelType, channelNumber, allPages);
            }

            return new MK8Result<ChannelCalibrationData> { Result = null, IsValid = false };
        }

        /// <summary>
        /// The channel's hardware type is taken from deviceParameters.ChannelSetups, indexed by
        /// channelNumber, so channelNumber must be a valid index into that list. The AllPages
        /// handed on is the one Serialize was called on with deviceParameters, so no setup block is
        /// read from the device.
        /// </summary>
        public async Task<MK8Result<ChannelCalibrationData>> GetCalibration(string serialNumber, int channelNumber, DeviceParameters deviceParameters)
        {
            AllPages allPages = new AllPages();
            allPages.Serialize(deviceParameters);

            Mk8ChannelTypes channelType = deviceParameters.ChannelSetups[channelNumber].ChannelHardwareType;

            return await GetCalibration(serialNumber, channelType, channelNumber, allPages);
        }

        /// <summary>
        /// Finds the channel slot whose ChannelNumber matches, reads that slot's calibration record
        /// from flash, and decodes it with the config class chosen by channelType.
        /// </summary>
        public async Task<MK8Result<ChannelCalibrationData>> GetCalibration(string serialNumber, Mk8ChannelTypes channelType, int channelNumber, AllPages allPages)
        {
            MK8ReadFromFlash task = new MK8ReadFromFlash();

            // Pages are scanned in order. Within a page, slot A is tested before slot B, and the
            // first slot that matches and decodes successfully returns.
            foreach (ChannelPage page in allPages.ChannelPages)
            {
                int length = 0;
                int eeprom = 0;
                int pointer = 0;

                DeviceSetupChannelRecord channelRecord = new DeviceSetupChannelRecord();

                // A slot A match takes its calibration record location from HostA and keeps
                // SetupA, whose display table location is passed to Deserialize; slot B does the
                // same with HostB and SetupB.
                if (page.SetupA.ChannelNumber == channelNumber)
                {
                    length = page.HostA.CalibrationRecordLength;
                    eeprom = page.HostA.CalibrationRecordEEPROM;
                    pointer = page.HostA.CalibrationRecordPointer;
                    channelRecord = page.SetupA;
                }
                else if (page.SetupB.ChannelNumber == channelNumber)
                {
                    length = page.HostB.CalibrationRecordLength;
                    eeprom = page.HostB.CalibrationRecordEEPROM;
                    pointer = page.HostB.CalibrationRecordPointer;
                    channelRecord = page.SetupB;
                }
                else
                {
                    continue;
                }

                // The read length is rounded up to whole 128-byte pages. For example, a record
                // length of 200 becomes 256, while 256 stays 256 and 0 stays 0.
                if (length % 128 != 0)
                {
                    length = ((length / 128) + 1) * 128;
                }

                // Read header with the 16-bit pointer and length split high byte first. For
                // example, pointer 0x0300 and length 256 give bytes eeprom, 0x03, 0x00, 0x01,
                // 0x00.
                byte[] readArgs = new byte[] { (byte)eeprom, ((byte)((pointer & 0xFF00) >> 8)), ((byte)(pointer & 0xFF)), ((byte)((length & 0xFF00) >> 8)), ((byte)(length & 0xFF)) };
                MK8Result<byte[]> getCalibrateDataResult = await task.DoTask(serialNumber, readArgs);

                // A failed or empty read does not return: the loop moves on to the next page. The
                // same happens when channelType matches none of the cases below, since the switch
                // has no default.
                if (getCalibrateDataResult.IsValid && getCalibrateDataResult.Result != null && getCalibrateDataResult.Result.Count() > 0)
                {
                    // Humidity and Thermistor share the three-point decoder, and both precision
                    // thermocouple types share one decoder. Every decoder receives the setup
                    // record's display table EEPROM and pointer plus the channel number.
                    switch (channelType)
                    {
                        case Mk8ChannelTypes.Humidity:
                        case Mk8ChannelTypes.Thermistor:
                            ThreePointCalibrationConfig threePointCalibrationConfig = new ThreePointCalibrationConfig();
                            threePointCalibrationConfig.Deserialize(getCalibrateDataResult.Result, channelRecord.DisplayTableEEPROM, channelRecord.DisplayTablePointer, channelNumber);

                            return new MK8Result<ChannelCalibrationData> { Result = threePointCalibrationConfig, IsValid = true };

                        case Mk8ChannelTypes.Differential_Pressure:
                            DifferentialPressureCalibrationConfig differentialPressureCalibrationConfig = new DifferentialPressureCalibrationConfig();
                            differentialPressureCalibrationConfig.Deserialize(getCalibrateDataResult.Result, channelRecord.DisplayTableEEPROM, channelRecord.DisplayTablePointer, channelNumber);

                            return new MK8Result<ChannelCalibrationData> { Result = differentialPressureCalibrationConfig, IsValid = true };

                        case Mk8ChannelTypes.Linear:
                            LinearCalibrationConfig linearCalibrationConfig = new LinearCalibrationConfig();
                            linearCalibrationConfig.Deserialize(getCalibrateDataResult.Result, channelRecord.DisplayTableEEPROM, channelRecord.DisplayTablePointer, channelNumber);

                            return new MK8Result<ChannelCalibrationData> { Result = linearCalibrationConfig, IsValid = true };

                        case Mk8ChannelTypes.Lux:
                            LuxCalibrationConfig luxCalibrationConfig = new LuxCalibrationConfig();
                            luxCalibrationConfig.Deserialize(getCalibrateDataResult.Result, channelRecord.DisplayTableEEPROM, channelRecord.DisplayTablePointer, channelNumber);

                            return new MK8Result<ChannelCalibrationData> { Result = luxCalibrationConfig, IsValid = true };

                        case Mk8ChannelTypes.UV:
                            UvCalibrationConfig uvCalibrationConfig = new UvCalibrationConfig();
                            uvCalibrationConfig.Deserialize(getCalibrateDataResult.Result, channelRecord.DisplayTableEEPROM, channelRecord.DisplayTablePointer, channelNumber);

                            return new MK8Result<ChannelCalibrationData> { Result = uvCalibrationConfig, IsValid = true };

                        case Mk8ChannelTypes.Platinum:
                            PlatinumCalibrationConfig platinumCalibrationConfig = new PlatinumCalibrationConfig();
                            platinumCalibrationConfig.Deserialize(getCalibrateDataResult.Result, channelRecord.DisplayTableEEPROM, channelRecord.DisplayTablePointer, channelNumber);

                            return new MK8Result<ChannelCalibrationData> { Result = platinumCalibrationConfig, IsValid = true };

                        case Mk8ChannelTypes.Digital:
                            DigitalCalibrationConfig digitalCalibrationConfig = new DigitalCalibrationConfig();
                            digitalCalibrationConfig.Deserialize(getCalibrateDataResult.Result, channelRecord.DisplayTableEEPROM, channelRecord.DisplayTablePointer, channelNumber);

                            return new MK8Result<ChannelCalibrationData> { Result = digitalCalibrationConfig, IsValid = true };

                        case Mk8ChannelTypes.Precision_TC_TypeT:
                        case Mk8ChannelTypes.Precision_TC_TypeK:
                            PrecisionThermocoupleCalibrationConfig precisionThermocoupleCalibrationConfig = new PrecisionThermocoupleCalibrationConfig();
                            precisionThermocoupleCalibrationConfig.Deserialize(getCalibrateDataResult.Result, channelRecord.DisplayTableEEPROM, channelRecord.DisplayTablePointer, channelNumber);

                            return new MK8Result<ChannelCalibrationData> { Result = precisionThermocoupleCalibrationConfig, IsValid = true };
                    }
                }
            }

            // Reached when no slot matched the channel number, every matching read failed or was
            // empty, or the channel type has no decoder.
            return new MK8Result<ChannelCalibrationData> { Result = null, IsValid = false };
        }

        /// <summary>
        /// Rebuilds every active channel's calibration block and writes the whole run in one flash
        /// write starting at the first page's slot A display table. Existing bytes pad the partial
        /// 128-byte pages at each end. Precision thermocouple devices are handed off to a separate
        /// routine.
        /// </summary>
        public async Task<MK8Result<bool>> SetCalibration(string serialNumber, List<ChannelCalibrationData> calibrationData, IProgress<int> progress = null)
        {
            AllPages allPages = new AllPages();

            MK8Result<bool> result = new MK8Result<bool>();

            MK8ReadFromFlash mk8ReadFromFlash = new MK8ReadFromFlash();
            byte[] readArgs = new byte[] { 00, 00, 0, 04, 00 };
            MK8Result<byte[]> flashData = await mk8ReadFromFlash.DoTask(serialNumber, readArgs);

            if (flashData.IsValid)
            {
                // The full 1024 bytes are decoded here, not the 640-byte slice used by
                // GetLoggingSetup and GetCalibration.
                allPages.Deserialize(flashData.Result);

                SelmetraDataHandler dataHandler = new SelmetraDataHandler();

                List<byte> dataArgs = new List<byte>();
                List<byte> pageStart = new List<byte>();
                List<byte> tempDataArgs = new List<byte>();
                List<byte> pageEnd = new List<byte>();

                int startEeprom = 0;
                int startPointer = 0;

                // After sorting, entries are looked up by a slot's ChannelNumber used as a list
                // index. The list therefore needs one entry per channel, with the entry for
                // channel n at position n; a gap shifts every later lookup.
                calibrationData = calibrationData.OrderBy(s => s.ChannelNumber).ToList();

                //precision thermocouple needs to be in a separate device write as they end up jumping between channels
                if (allPages.ChannelPages[0].SetupA.ChannelHardwareType == Mk8ChannelTypes.Precision_TC_TypeT ||
                    allPages.ChannelPages[0].SetupA.ChannelHardwareType == Mk8ChannelTypes.Precision_TC_TypeK)
                {
                    // Only slot A of the first page is checked to choose the thermocouple path;
                    // the layout already read is passed along so it is not read again.
                    return await SetPrecisionThermocoupleCalibration(serialNumber, calibrationData, allPages, progress);
                }


                //if the active channel count is odd then we need to increment by 1 to get at the last pages
                int loopCount;
                // Each channel page holds two slots, so pages to visit is the channel count
                // rounded up to even, then halved. For example, 5 active channels give 6 / 2 = 3
                // pages, and 4 give 2.
                if (allPages.SettingPages.BasicDeviceSetup.ActiveChannelCount % 2 == 0)
                {
                    loopCount = allPages.SettingPages.BasicDeviceSetup.ActiveChannelCount;
                }
                else
                {
                    loopCount = allPages.SettingPages.BasicDeviceSetup.ActiveChannelCount + 1;
                }

                loopCount /= 2;

                //this assumes that there are at least 15 or 16 channel pages filled with either real channels or filler channels
                for (int i = 0; i < loopCount; i++)
                {
                    //if this is not a filler channel then calibration may need to be written
                    if (allPages.ChannelPages[i].SetupA.ChannelHardwareType != Mk8ChannelTypes.FillerChannel &&
                        allPages.ChannelPages[i].SetupA.ChannelHardwareType != Mk8ChannelTypes.None)
                    {
                        byte channelNumber = allPages.ChannelPages[i].SetupA.ChannelNumber;

                        // Per channel the bytes appended are, in order: the calibration tables,
                        // offset tables for differential pressure only, the serialized calibration
                        // data, and three 0xFF bytes. The device layout expects channels back to
                        // back in page order.
                        tempDataArgs.AddRange(dataHandler.CreateCalibrationTables(calibrationData[channelNumber]));

                        if (allPages.ChannelPages[i].SetupA.ChannelHardwareType == Mk8ChannelTypes.Differential_Pressure)
                        {
                            // The cast needs the entry for this channel to be a
                            // DifferentialPressureCalibrationConfig. Offset tables are only added
                            // for slot A channels; the slot B branch below never adds them.
                            tempDataArgs.AddRange(dataHandler.CreateOffsetTables((DifferentialPressureCalibrationConfig)calibrationData[channelNumber]));
                        }

                        tempDataArgs.AddRange(calibrationData[channelNumber].Serialize(calibrationData[channelNumber], calibrationData[channelNumber].ChannelType));

                        tempDataArgs.AddRange(new byte[] { 255, 255, 255 });

                        // The first page's slot A fixes the write start, and every later channel's
                        // bytes follow it contiguously.
                        if (i == 0)
                        {
                            // If the display table does not start on a 128-byte boundary, the
                            // write is moved back to the page start. The bytes between that start
                            // and the table are read and written back unchanged. For example,
                            // pointer 300 gives a page start of 256 and a 44-byte prefix.
                            if (allPages.ChannelPages[0].SetupA.DisplayTablePointer % 128 != 0)
                            {
                                //get the beginning of the data
                                int pageStartPointer = (allPages.ChannelPages[0].SetupA.DisplayTablePointer / 128) * 128;

                                startPointer = pageStartPointer;
                                startEeprom = allPages.ChannelPages[0].SetupA.DisplayTableEEPROM;

                                MK8ReadFromFlash getPageStarts = new MK8ReadFromFlash();
                                // Reads one 128-byte page at the rounded-down pointer; the
                                // pointer's high and low bytes come from the shifts and byte
                                // casts.
                                byte[] getArgs = new byte[] { allPages.ChannelPages[0].SetupA.DisplayTableEEPROM, (byte)(pageStartPointer >> 8), (byte)(pageStartPointer), 00, 128 };
                                MK8Result<byte[]> getStart = await getPageStarts.DoTask(serialNumber, getArgs);
                                if (getStart.IsValid)
                                {
                                    // Only the first (pointer - pageStart) bytes are kept, which
                                    // are the existing bytes before the table; the rest of that
                                    // page is replaced by new data.
                                    pageStart.AddRange(SelmetraDataHandler.GetSubArray(getStart.Result, 0, (allPages.ChannelPages[0].SetupA.DisplayTablePointer - pageStartPointer)));
                                }
                                else
                                {
                                    // A failed prefix read aborts before anything is written, so
                                    // flash is left untouched.
                                    return new MK8Result<bool> { IsValid = false, Result = false };
                                }
                            }
                            else
                            {
                                startEeprom = allPages.ChannelPages[0].SetupA.DisplayTableEEPROM;
                                startPointer = allPages.ChannelPages[0].SetupA.DisplayTablePointer;
                            }
                        }
                    }

                    // Slot B is skipped for filler, none, unassigned or hidden channels, which is
                    // a wider set than the filler and none exclusions applied to slot A.
                    if (allPages.ChannelPages[i].SetupB.ChannelHardwareType != Mk8ChannelTypes.FillerChannel &&
                        allPages.ChannelPages[i].SetupB.ChannelHardwareType != Mk8ChannelTypes.None &&
                        allPages.ChannelPages[i].SetupB.ChannelHardwareType != Mk8ChannelTypes.Unassigned &&
                        allPages.ChannelPages[i].SetupB.Configuration != ChannelConfiguration.HiddenChannel)
                    {
                        byte channelNumber = allPages.ChannelPages[i].SetupB.ChannelNumber;

                        tempDataArgs.AddRange(dataHandler.CreateCalibrationTables(calibrationData[channelNumber]));
                        tempDataArgs.AddRange(calibrationData[channelNumber].Serialize(calibrationData[channelNumber], calibrationData[channelNumber].ChannelType));

                        tempDataArgs.AddRange(new byte[] { 255, 255, 255 });
                    }
                }

                // If prefix plus new data does not end on a page boundary, the rest of the last
                // page is read back so the write still covers whole pages.
                if ((pageStart.Count + tempDataArgs.Count) % 128 != 0)
                {
                    DeviceSetupChannelRecord channelPage = allPages.ChannelPages[0].SetupA;

                    //get the end of the data
                    int pageEndPointer = (((channelPage.DisplayTablePointer / 128) * 128) + tempDataArgs.Count + pageStart.Count);
                    // Rounds the end address down to the last page's start. For example, table at
                    // 300 (page 256), prefix 44, data 150: end 256 + 150 + 44 = 450, last page
                    // 384, and the next boundary pageEndStart is 512.
                    pageEndPointer = (pageEndPointer / 128) * 128;
                    int pageEndStart = ((pageEndPointer / 128) + 1) * 128;

                    MK8ReadFromFlash getPageEnd = new MK8ReadFromFlash();
                    byte[] getEndArgs = new byte[] { channelPage.DisplayTableEEPROM, (byte)(pageEndPointer >> 8), (byte)(pageEndPointer), 00, 128 };
                    MK8Result<byte[]> getEnd = await getPageEnd.DoTask(serialNumber, getEndArgs);
                    if (getEnd.IsValid)
                    {
                        // Continuing the example: the tail is 512 - 450 = 62 bytes, taken from
                        // offset 450 - 384 = 66 in the page just read, so the existing bytes
                        // beyond the new data survive.
                        int length = pageEndStart - ((channelPage.DisplayTablePointer / 128) * 128 + tempDataArgs.Count + pageStart.Count);
                        int pointer = ((channelPage.DisplayTablePointer / 128) * 128 + tempDataArgs.Count + pageStart.Count) - pageEndPointer;
                        pageEnd.AddRange(SelmetraDataHandler.GetSubArray(getEnd.Result, pointer, length));
                    }
                    else
                    {
                        return new MK8Result<bool> { IsValid = false, Result = false };
                    }
                }

                // Prefix, data and tail now add up to a multiple of 128, so this division is
                // exact; 44 + 150 + 62 = 256 gives 2 pages.
                int pageCount = ((pageStart.Count + pageEnd.Count + tempDataArgs.Count) / 128);

                MK8WriteToFlash mk8WriteToFlash = new MK8WriteToFlash();

                // Write header: start EEPROM and pointer (already page-aligned), then the length
                // as a count of 128-byte pages rather than bytes.
                byte[] args = new byte[] { (byte)startEeprom,
                                           (byte)((startPointer & 0xFF00) >> 8),   //Pointer MSB
                                           (byte)(startPointer & 0xFF),   //Pointer LSB
                                           (byte)((pageCount & 0xFF00) >> 8), //Length MSB
                                           (byte)(pageCount & 0xFF) };//Length LSB

                dataArgs.AddRange(args);

                // Data order in the write is prefix, new calibration bytes, then tail, matching
                // the contiguous range from the page-aligned start.
                if (pageStart.Count > 0)
                {
                    dataArgs.AddRange(pageStart);
                }

                dataArgs.AddRange(tempDataArgs);

                if (pageEnd.Count > 0)
                {
                    dataArgs.AddRange(pageEnd);
                }

                // Only IsValid of the write is checked; on success Result is set to true
                // regardless of the write's own Result.
                result = await mk8WriteToFlash.DoTask(serialNumber, dataArgs.ToArray(), progress);

                if (result.IsValid)
                {
                    return new MK8Result<bool> { Result = true, IsValid = true };
                }
            }

            return new MK8Result<bool> { Result = false, IsValid = false };
        }

        /// <summary>
        /// Writes one channel's calibration at that channel's own DisplayTableEeprom and
        /// DisplayTablePointer, with no layout read. The same prefix, data and tail page padding is
        /// used as in the list overload.
        /// </summary>
        public async Task<MK8Result<bool>> SetCalibration(string serialNumber, ChannelCalibrationData calibrationData, IProgress<int> progress = null)
        {
            SelmetraDataHandler dataHandler = new SelmetraDataHandler();

            List<byte> dataArgs = new List<byte>();
            List<byte> pageStart = new List<byte>();
            List<byte> tempDataArgs = new List<byte>();
            List<byte> pageEnd = new List<byte>();

            int startEeprom = 0;
            int startPointer = 0;

            // Unaligned start: for example, pointer 300 writes from 256 and keeps the 44 existing
            // bytes before the table.
            if (calibrationData.DisplayTablePointer % 128 != 0)
            {
                //get the beginning of the data
                int pageStartPointer = (calibrationData.DisplayTablePointer / 128) * 128;

                startPointer = pageStartPointer;
                startEeprom = calibrationData.DisplayTableEeprom;

                MK8ReadFromFlash getPageStarts = new MK8ReadFromFlash();
                byte[] getArgs = new byte[] { (byte)calibrationData.DisplayTableEeprom, (byte)(pageStartPointer >> 8), (byte)(pageStartPointer), 00, 128 };
                MK8Result<byte[]> getStart = await getPageStarts.DoTask(serialNumber, getArgs);
                if (getStart.IsValid)
                {
                    pageStart.AddRange(SelmetraDataHandler.GetSubArray(getStart.Result, 0, (calibrationData.DisplayTablePointer - pageStartPointer)));
                }
                else
                {
                    // A failed prefix read returns before any write.
                    return new MK8Result<bool> { IsValid = false, Result = false };
                }
            }
            else
            {
                startEeprom = (byte)calibrationData.DisplayTableEeprom;
                startPointer = calibrationData.DisplayTablePointer;
            }

            // Bytes are the calibration tables, offset tables only for DiffPressure, the
            // serialized data, then three 0xFF bytes, the same order as the list overload.
            tempDataArgs.AddRange(dataHandler.CreateCalibrationTables(calibrationData));

            if (calibrationData.ChannelType == CalibrationChannelTypes.DiffPressure)
            {
                tempDataArgs.AddRange(dataHandler.CreateOffsetTables((DifferentialPressureCalibrationConfig)calibrationData));
            }

            tempDataArgs.AddRange(calibrationData.Serialize(calibrationData, calibrationData.ChannelType));

            tempDataArgs.AddRange(new byte[] { 255, 255, 255 });

            // Same tail calculation as the list overload, but based on this channel's own display
            // table pointer and EEPROM.
            if ((pageStart.Count + tempDataArgs.Count) % 128 != 0)
            {
                ChannelCalibrationData channelPage = calibrationData;

                //get the end of the data
                int pageEndPointer = (((channelPage.DisplayTablePointer / 128) * 128) + tempDataArgs.Count + pageStart.Count);
                pageEndPointer = (pageEndPointer / 128) * 128;
                int pageEndStart = ((pageEndPointer / 128) + 1) * 128;

                MK8ReadFromFlash getPageEnd = new MK8ReadFromFlash();
                byte[] getEndArgs = new byte[] { (byte)channelPage.DisplayTableEeprom, (byte)(pageEndPointer >> 8), (byte)(pageEndPointer), 00, 128 };
                MK8Result<byte[]> getEnd = await getPageEnd.DoTask(serialNumber, getEndArgs);
                if (getEnd.IsValid)
                {
                    int length = pageEndStart - ((channelPage.DisplayTablePointer / 128) * 128 + tempDataArgs.Count + pageStart.Count);
                    int pointer = ((channelPage.DisplayTablePointer / 128) * 128 + tempDataArgs.Count + pageStart.Count) - pageEndPointer;
                    pageEnd.AddRange(SelmetraDataHandler.GetSubArray(getEnd.Result, pointer, length));
                }
                else
                {
                    return new MK8Result<bool> { IsValid = false, Result = false };
                }
            }

            MK8WriteToFlash mk8WriteToFlash = new MK8WriteToFlash();

            // Exact page count of the padded write; for example, 44 + 150 + 62 = 256 gives 2.
            int pageCount = ((pageStart.Count + pageEnd.Count + tempDataArgs.Count) / 128);

            byte[] args = new byte[] { (byte)startEeprom,
                                       (byte)((startPointer & 0xFF00) >> 8),   //Pointer MSB
                                       (byte)(startPointer & 0xFF),   //Pointer LSB
                                       (byte)((pageCount & 0xFF00) >> 8), //Length MSB
                                       (byte)(pageCount & 0xFF) };//Length LSB

            dataArgs.AddRange(args);

            if (pageStart.Count > 0)
            {
                dataArgs.AddRange(pageStart);
            }

            dataArgs.AddRange(tempDataArgs);

            if (pageEnd.Count > 0)
            {
                dataArgs.AddRange(pageEnd);
            }

            MK8Result<bool> result = await mk8WriteToFlash.DoTask(serialNumber, dataArgs.ToArray(), progress);

            if (result.IsValid == true)
            {
                // Reports 100 on success only; intermediate progress comes from the write task.
                progress?.Report(100);
                return new MK8Result<bool> { Result = true, IsValid = true };
            }

            return new MK8Result<bool> { Result = false, IsValid = false };
        }

        /// <summary>
        /// Writes a three-point calibration at the display table of the first page's slot A,
        /// whatever channel the calibration belongs to. The whole block is read and modified in
        /// memory before it is written back.
        /// </summary>
        public async Task<MK8Result<bool>> SetThreePointCalibration(string serialNumber, ThreePointCalibrationConfig calibration)
        {
            AllPages allPages = new AllPages();

            MK8ReadFromFlash mk8ReadFromFlash = new MK8ReadFromFlash();
            byte[] readArgs = new byte[] { 00, 00, 0, 04, 00 };
            MK8Result<byte[]> flashData = await mk8ReadFromFlash.DoTask(serialNumber, readArgs);

            if (flashData.IsValid)
            {
                // The full 1024-byte block is decoded only to find slot A's display table
                // location.
                allPages.Deserialize(flashData.Result);

                SelmetraDataHandler dataHandler = new SelmetraDataHandler();

                List<byte> dataArgs = new List<byte>();
                List<byte> tempDataArgs = new List<byte>();

                MK8WriteToFlash mk8WriteToFlash = new MK8WriteToFlash();

                tempDataArgs.AddRange(dataHandler.CreateCalibrationTables(calibration));
                // Uses the single-argument Serialize overload, unlike the other writers, which
                // also pass the channel type.
                tempDataArgs.AddRange(calibration.Serialize(calibration));

                tempDataArgs.AddRange(new byte[] { 255, 255, 255 });

                // The write covers whole 128-byte pages: the pages it touches are read first, so
                // the bytes before and after the calibration are written back unchanged.
                DeviceSetupChannelRecord channelPage = allPages.ChannelPages[0].SetupA;
                int startPointer = (channelPage.DisplayTablePointer / 128) * 128;
                // Pages spanned by the offset into the first page plus the data, rounded up. For
                // example, pointer 300, start 256, 150 data bytes: (44 + 150 + 127) / 128 = 2
                // pages.
                int pageCount = (channelPage.DisplayTablePointer - startPointer + tempDataArgs.Count + 127) / 128;
                // This read's length is given in bytes (pageCount * 128), whereas the write header
                // below gives pages.
                MK8Result<byte[]> pages = await mk8ReadFromFlash.DoTask(serialNumber, new byte[] { channelPage.DisplayTableEEPROM, (byte)(startPointer >> 8), (byte)startPointer, (byte)((pageCount * 128) >> 8), (byte)(pageCount * 128) });
                if (!pages.IsValid)
                {
                    return new MK8Result<bool> { Result = false, IsValid = false };
                }
                // New bytes overwrite the read-back buffer starting at the table's offset within
                // the first page; bytes before and after are left as read.
                tempDataArgs.CopyTo(pages.Result, channelPage.DisplayTablePointer - startPointer);

                // readArgs is reused as the write header: the same EEPROM and start pointer, with
                // the length now in pages.
                readArgs = new byte[] { channelPage.DisplayTableEEPROM,
                                            (byte)((startPointer & 0xFF00) >> 8),   //Pointer MSB
                                            (byte)(startPointer & 0xFF),   //Pointer LSB
                                            (byte)((pageCount & 0xFF00) >> 8), //Length MSB
                                            (byte)(pageCount & 0xFF) }; //Length LSB

                dataArgs.AddRange(readArgs);
                // The payload is the whole modified buffer, so its length matches the page count
                // in the header.
                dataArgs.AddRange(pages.Result);

                MK8Result<bool> result = await mk8WriteToFlash.DoTask(serialNumber, dataArgs.ToArray());

                if (result.IsValid)
                {
                    return new MK8Result<bool> { Result = true, IsValid = true };
                }
            }

            return new MK8Result<bool> { Result = false, IsValid = false };
        }

        /// <summary>
        /// Writes in two phases. First one block at slot A's offset table location holds, for each
        /// included channel, its offset tables, serialized data and three 0xFF bytes. Then each
        /// channel's display table is written on its own at that slot's display table pointer.
        /// </summary>
        public async Task<MK8Result<bool>> SetPrecisionThermocoupleCalibration(string serialNumber, List<ChannelCalibrationData> calibration, AllPages allPages, IProgress<int> progress = null)
        {
            SelmetraDataHandler dataHandler = new SelmetraDataHandler();

            List<byte> firstEepromData = new List<byte>();
            List<byte[]> displayTable = new List<byte[]>();

            List<bool> displayTableWriteResults = new List<bool>();

            int channelCount = calibration.Count;

            int startPointer = 0;

            try
            {
                // An unaligned offset table start moves the write back to the 128-byte page start,
                // and the existing leading bytes go first in firstEepromData. For example, pointer
                // 300 gives start 256 and 44 kept bytes.
                if (allPages.ChannelPages[0].SetupA.OffsetTablePointer % 128 != 0)
                {
                    //get the beginning of the data
                    int pageStartPointer = (allPages.ChannelPages[0].SetupA.OffsetTablePointer / 128) * 128;

                    startPointer = pageStartPointer;

                    MK8ReadFromFlash getPageStarts = new MK8ReadFromFlash();
                    byte[] getArgs = new byte[] { allPages.ChannelPages[0].SetupA.OffsetTableEEPROM, (byte)(pageStartPointer >> 8), (byte)(pageStartPointer), 00, 128 };
                    MK8Result<byte[]> getStart = await getPageStarts.DoTask(serialNumber, getArgs);
                    if (getStart.IsValid)
                    {
                        firstEepromData.AddRange(SelmetraDataHandler.GetSubArray(getStart.Result, 0, (allPages.ChannelPages[0].SetupA.OffsetTablePointer - pageStartPointer)));
                    }
                    else
                    {
                        return new MK8Result<bool> { IsValid = false, Result = false };
                    }
                }
                else
                {
                    startPointer = allPages.ChannelPages[0].SetupA.OffsetTablePointer;
                }

                #region first channel

                // Channel 0 data is included only when slot A is a real, visible channel;
                // calibration[0] must then be a PrecisionThermocoupleCalibrationConfig for the
                // cast.
                if (allPages.ChannelPages[0].SetupA.ChannelHardwareType != Mk8ChannelTypes.Unassigned &&
                   allPages.ChannelPages[0].SetupA.ChannelHardwareType != Mk8ChannelTypes.None &&
                   allPages.ChannelPages[0].SetupA.ChannelHardwareType != Mk8ChannelTypes.FillerChannel &&
                   allPages.ChannelPages[0].SetupA.Configuration != ChannelConfiguration.HiddenChannel)
                {
                    firstEepromData.AddRange(dataHandler.CreateOffsetTables((PrecisionThermocoupleCalibrationConfig)calibration[0]));
                    firstEepromData.AddRange(calibration[0].Serialize(calibration[0], calibration[0].ChannelType));
                    firstEepromData.AddRange(new byte[] { 255, 255, 255 });

                    displayTable.Add(dataHandler.CreateCalibrationTables(calibration[0]));
                }

                #endregion

                #region second channel

                // Slot B is considered only when the list has a second entry, and its data is then
                // taken from calibration[1].
                if (channelCount > 1)
                {
                    if (allPages.ChannelPages[0].SetupB.ChannelHardwareType != Mk8ChannelTypes.Unassigned &&
                        allPages.ChannelPages[0].SetupB.ChannelHardwareType != Mk8ChannelTypes.None &&
                        allPages.ChannelPages[0].SetupB.ChannelHardwareType != Mk8ChannelTypes.FillerChannel &&
                        allPages.ChannelPages[0].SetupB.Configuration != ChannelConfiguration.HiddenChannel)
                    {
                        firstEepromData.AddRange(dataHandler.CreateOffsetTables((PrecisionThermocoupleCalibrationConfig)calibration[1]));
                        firstEepromData.AddRange(calibration[1].Serialize(calibration[1], calibration[1].ChannelType));
                        firstEepromData.AddRange(new byte[] { 255, 255, 255 });

                        displayTable.Add(dataHandler.CreateCalibrationTables(calibration[1]));
                    }
                }

                #endregion

                //if the two precision thermocouple channels push the offset data over a 128 byte boundary then the 
                //last page needs to be loaded with some existing data
                if (firstEepromData.Count % 128 != 0)
                {
                    // The end of the offset data is located from the start of the block, which
                    // begins with slot A's offset data.
                    DeviceSetupChannelRecord channelPage = channelCount > 1 ? allPages.ChannelPages[0].SetupB : allPages.ChannelPages[0].SetupA;

                    //get the end of the data
                    int pageEndPointer = startPointer + firstEepromData.Count;
                    // Rounds the end of the data down to its page start. For example, start 256
                    // plus 194 bytes (44 prefix, 150 data) ends at 450, giving page 384 and next
                    // boundary 512.
                    pageEndPointer = (pageEndPointer / 128) * 128;
                    int pageEndStart = ((pageEndPointer / 128) + 1) * 128;

                    MK8ReadFromFlash getPageEnd = new MK8ReadFromFlash();
                    byte[] getEndArgs = new byte[] { channelPage.OffsetTableEEPROM, (byte)(pageEndPointer >> 8), (byte)(pageEndPointer), 00, 128 };
                    MK8Result<byte[]> getEnd = await getPageEnd.DoTask(serialNumber, getEndArgs);

                    if (getEnd.IsValid)
                    {
                        int getLength = pageEndStart - (startPointer + firstEepromData.Count);

                        // Continuing the example: getLength is 512 - 450 = 62, so the last 62
                        // bytes of the 128-byte page just read are kept, starting at offset 128 -
                        // 62 = 66.
                        firstEepromData.AddRange(SelmetraDataHandler.GetSubArray(getEnd.Result, (128 - getLength), getLength));
                    }
                    else
                    {
                        return new MK8Result<bool> { IsValid = false, Result = false };
                    }
                }

                MK8WriteToFlash mk8WriteToFlash = new MK8WriteToFlash();

                // After padding the block is a whole number of pages, for example 256 bytes giving
                // 2.
                int pageCount = (firstEepromData.Count / 128);

                // The EEPROM always comes from slot A's offset table record, while startPointer
                // was set above from the same record.
                byte[] args = new byte[] { allPages.ChannelPages[0].SetupA.OffsetTableEEPROM,
                                           (byte)((startPointer & 0xFF00) >> 8),   //Pointer MSB
                                           (byte)(startPointer & 0xFF),   //Pointer LSB
                                           (byte)((pageCount & 0xFF00) >> 8), //Length MSB
                                           (byte)(pageCount & 0xFF) };//Length LSB

                List<byte> firstEepromArgs = new List<byte>();

                firstEepromArgs.AddRange(args);
                firstEepromArgs.AddRange(firstEepromData);

                // The offset block's result is kept but not checked here; the display tables are
                // written whether it succeeded or not, and it is only judged at the end.
                MK8Result<bool> firstEepromResult = await mk8WriteToFlash.DoTask(serialNumber, firstEepromArgs.ToArray(), progress);

                //write the display tables
                for (int i = 0; i < displayTable.Count; i++)
                {
                    // The first display table goes to slot A's location and any second one to slot
                    // B's, matching the order they were added above.
                    DeviceSetupChannelRecord channelPage = i > 0 ? allPages.ChannelPages[0].SetupB : allPages.ChannelPages[0].SetupA;
                    MK8WriteToFlash mk8WriteToFlash2 = new MK8WriteToFlash();

                    pageCount = (displayTable[i].Length);
                    // The page count is the table length divided by 128, rounded down; for
                    // example, 256 bytes give 2 and 300 bytes also give 2. The full table bytes
                    // are still appended after the header.
                    pageCount = (int)Math.Floor((decimal)pageCount / 128);

                    args = new byte[] { channelPage.DisplayTableEEPROM,
                                           (byte)((channelPage.DisplayTablePointer & 0xFF00) >> 8),   //Pointer MSB
                                           (byte)(channelPage.DisplayTablePointer & 0xFF),   //Pointer LSB
                                           (byte)((pageCount & 0xFF00) >> 8), //Length MSB
                                           (byte)(pageCount & 0xFF) };//Length LSB


                    List<byte> tempDataArgs = new List<byte>();

                    tempDataArgs.AddRange(args);
                    tempDataArgs.AddRange(displayTable[i]);

                    MK8Result<bool> displayTableWriteResult = await mk8WriteToFlash2.DoTask(serialNumber, tempDataArgs.ToArray(), progress);

                    if (displayTableWriteResult.IsValid)
                    {
                        displayTableWriteResults.Add(displayTableWriteResult.Result);
                    }
                    else
                    {
                        // An invalid display table write returns at once, even if the offset block
                        // was already written.
                        return new MK8Result<bool> { Result = false, IsValid = false };
                    }
                }

                // Success needs the offset write to be valid and each display table written to
                // report true. When no display table was written the result is invalid.
                if (displayTableWriteResults.Count == 1)
                {
                    if (firstEepromResult.IsValid && displayTableWriteResults[0])
                    {
                        return new MK8Result<bool> { Result = true, IsValid = true };
                    }
                }
                else if (displayTableWriteResults.Count > 1)
                {
                    if (firstEepromResult.IsValid && displayTableWriteResults[0] && displayTableWriteResults[1])
                    {
                        return new MK8Result<bool> { Result = true, IsValid = true };
                    }
                }
                else
                {
                    return new MK8Result<bool> { Result = false, IsValid = false };
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Reached when display tables were written but the offset block was invalid or a table
            // write reported false.
            return new MK8Result<bool> { Result = false, IsValid = false };
        }

        /// <summary>
        /// Starts recording with a start time rounded to a minute boundary about three minutes
        /// ahead. It sends a fixed 23-byte argument block built from the current and aligned times
        /// and a mode byte chosen by isLogger.
        /// </summary>
        public async Task<MK8Result<bool>> StartLogging(string serialNumber, bool isLogger)
        {
            SelmetraDataHandler dataHandler = new SelmetraDataHandler();

            DateTime datetime = DateTime.Now;

            // Adds three minutes, then subtracts the current seconds. For example, 10:15:42
            // becomes 10:18:00, with milliseconds left as they are.
            DateTime alignedTime = datetime.AddMinutes(3);
            alignedTime = alignedTime.AddSeconds(-datetime.Second);

            // The aligned time is converted to the device's 32-bit start time value.
            uint startTime = SelmetraDataHandler.ConvertStartTime(alignedTime);

            // The mode byte differs between logger and non-logger use; it is the second-to-last
            // byte of the block.
            int command = isLogger ? 25 : 24;

            // Layout: start time low byte first (0x0A0B0C0D goes out as 0D 0C 0B 0A), three zero
            // bytes, then the current time through ToBCD as second, minute, hour, day of week,
            // day, month and year minus 2000. The aligned second, minute, hour and day follow,
            // then three zeros, the mode byte and a final zero.
            byte[] args = new byte[] { (byte)(startTime), //start time
                                       (byte)(startTime >> 8), //start time
                                       (byte)(startTime >> 16), //start time
                                       (byte)(startTime >> 24), //start time
                                       00, //10 reading LSB
                                       00, //10 reading MSB
                                       00, //10 reading LSB
                                       dataHandler.ToBCD(datetime.Second), //10 start date/time
                                       dataHandler.ToBCD(datetime.Minute), //10 start date/time
                                       dataHandler.ToBCD(datetime.Hour), //10 start date/time
                                       dataHandler.ToBCD((int)datetime.DayOfWeek), //10 start date/time
                                       dataHandler.ToBCD(datetime.Day), //10 start date/time
                                       dataHandler.ToBCD(datetime.Month), //10 start date/time
                                       dataHandler.ToBCD(datetime.Year - 2000), //10 start date/time
                                       dataHandler.ToBCD(alignedTime.Second), //10 start date/time
                                       dataHandler.ToBCD(alignedTime.Minute), //10 start date/time
                                       dataHandler.ToBCD(alignedTime.Hour), //10 start date/time
                                       dataHandler.ToBCD(alignedTime.Day), //10 start date/time
                                       0,
                                       0,
                                       0,
                                       (byte)command, //logging mode
                                       0 }; //padding

            MK8StartLogging mk8StartLogging = new MK8StartLogging();
            MK8Result<bool> writeResult = await mk8StartLogging.DoTask(serialNumber, args);
            // Only IsValid is checked; a valid response gives Result true regardless of the task's
            // Result.
            if (writeResult.IsValid)
            {
                return new MK8Result<bool> { Result = true, IsValid = true };
            }

            return new MK8Result<bool> { Result = false, IsValid = false };
        }

        /// <summary>
        /// Downloads the raw samples and the logging setup, gathers each active channel's
        /// calibration, then turns every block of 16-bit samples into a timestamped point with
        /// converted and raw values for up to three channels.
        /// </summary>
        public async Task<MK8Result<List<DownloadedLoggerPoint>>> DownloadLoggedData(string serialNumber)
        {
            MK8DownloadLoggedData mk8DownloadLoggedData = new MK8DownloadLoggedData();
            MK8Result<DownloadedLogger> data = await mk8DownloadLoggedData.DoTask(serialNumber);

            // Both the download and the setup read must be valid; the setup supplies the channel
            // layout, start time and interval used to decode the samples.
            MK8Result<AllPages> loggerInfo = await GetLoggingSetup(serialNumber);

            if (data.IsValid && loggerInfo.IsValid)
            {
                SelmetraDataHandler dataHandler = new SelmetraDataHandler();

                BasicDeviceSetup basicSetup = loggerInfo.Result.SettingPages.BasicDeviceSetup;

                List<ChannelPage> channelPages = loggerInfo.Result.ChannelPages;
                List<ChannelCalibrationData> calibrations = new List<ChannelCalibrationData>();

                // Walks pages in order, trying slot A then slot B, and stops adding once the list
                // holds ActiveChannelCount calibrations. A channel whose calibration read fails is
                // just left out, so later entries move up a position.
                for (int i = 0; i < basicSetup.ActiveChannelCount; i++)
                {
                    if (calibrations.Count < basicSetup.ActiveChannelCount)
                    {
                        Mk8ChannelTypes channelType = channelPages[i].SetupA.ChannelHardwareType;

                        MK8Result<ChannelCalibrationData> calibration = await GetCalibration(serialNumber, channelType,
                            channelPages[i].SetupA.ChannelNumber, loggerInfo.Result);
                        if (calibration.IsValid)
                        {
                            calibrations.Add(calibration.Result);
                        }

                        if (calibrations.Count < basicSetup.ActiveChannelCount)
                        {
                            channelType = channelPages[i].SetupB.ChannelHardwareType;

                            calibration = await GetCalibration(serialNumber, channelType,
                            channelPages[i].SetupB.ChannelNumber, loggerInfo.Result);
                            if (calibration.IsValid)
                            {
                                calibrations.Add(calibration.Result);
                            }
                        }
                    }
                }

                //calculate the logger start time
                DateTime fromTime = SelmetraDataHandler.ConvertTimeToDateTime(loggerInfo.Result.SettingPages.LoggerInfo.LoggerStartTime);

                //calculate the logger interval to second
                float interval = basicSetup.GetLoggingIntervalSeconds(basicSetup.LoggingInterval0, basicSetup.LoggingInterval1, basicSetup.LoggingInterval2);

                // Each sample is two bytes per channel, reduced by 2 when the second or third slot
                // is a filler. For example, 3 active channels with slot B of page 0 a filler give
                // 6 - 2 = 4 bytes per row.
                int blockSize = basicSetup.ActiveChannelCount * 2;

                //if the second channel is a filler then there is one less channel
                if (channelPages[0].SetupB.ChannelHardwareType == Mk8ChannelTypes.FillerChannel)
                {
                    blockSize -= 2;
                }

                //if the third channel is a filler then there is one less channel
                if (channelPages[1].SetupA.ChannelHardwareType == Mk8ChannelTypes.FillerChannel)
                {
                    blockSize -= 2;
                }

                List<DownloadedLoggerPoint> loggerData = new List<DownloadedLoggerPoint>();

                try
                {
                    // When no raw bytes were downloaded, the result is a valid empty list.
                    if (data.Result.LoggedPointsRaw.Count > 0)
                    {
                        // Whole rows only; trailing bytes short of a full row are dropped. For
                        // example, 102 bytes at 4 per row give 25 rows.
                        int logCount = data.Result.LoggedPointsRaw.Count / blockSize;
                        // The offset of the first downloaded row from the start of logging. For
                        // example, 25 rows against a LoggedPointCount of 40 give 15, so the first
                        // row is stamped 15 intervals after the start.
                        long startIndex = Math.Abs(logCount - data.Result.LoggedPointCount);

                        for (int i = 0; i < logCount; i++)
                        {
                            int index = i * blockSize;

                            // Row i is stamped fromTime + interval * (i + startIndex) seconds; for
                            // example, an interval of 60 puts row 0 with startIndex 15 at 900
                            // seconds.
                            TimeSpan addSpan = TimeSpan.FromSeconds((interval * (i + startIndex)));
                            DateTime logDateTime = fromTime.Add(addSpan);

                            // Each value is two bytes, high first, shifted right by 3 to drop the
                            // low 3 bits. For example, 0x12 0x38 gives 0x1238 = 4664, which
                            // becomes 583.
                            if (blockSize == 2)
                            {
                                //one channel
                                int raw1 = ((data.Result.LoggedPointsRaw[index] << 8) + data.Result.LoggedPointsRaw[index + 1]) >> 3;
                                double conv1 = SelmetraDataHandler.ConvertFromRaw(raw1, dataHandler.ConvertCalibrationChannelsToMk8Channels(calibrations[0].ChannelType), calibrations[0]);

                                loggerData.Add(new DownloadedLoggerPoint { DateTime = logDateTime, Data1 = conv1, Raw1 = (uint)raw1 });
                            }
                            else if (blockSize == 4)
                            {
                                // A Lux plus UV pair is read in stored order, the first word for
                                // calibration 0, and any converted value below 10 is reported as
                                // 0.
                                if (calibrations[0].ChannelType == CalibrationChannelTypes.Lux &&
                                    calibrations[1].ChannelType == CalibrationChannelTypes.Uv)
                                {
                                    int raw1 = ((data.Result.LoggedPointsRaw[index] << 8) + data.Result.LoggedPointsRaw[index + 1]) >> 3;
                                    double conv1 = SelmetraDataHandler.ConvertFromRaw(raw1, dataHandler.ConvertCalibrationChannelsToMk8Channels(calibrations[0].ChannelType), calibrations[0]);

                                    int raw2 = ((data.Result.LoggedPointsRaw[index + 2] << 8) + data.Result.LoggedPointsRaw[index + 3]) >> 3;
                                    double conv2 = SelmetraDataHandler.ConvertFromRaw(raw2, dataHandler.ConvertCalibrationChannelsToMk8Channels(calibrations[1].ChannelType), calibrations[1]);

                                    if (conv1 < 10)
                                    {
                                        conv1 = 0;
                                    }

                                    if (conv2 < 10)
                                    {
                                        conv2 = 0;
                                    }

                                    loggerData.Add(new DownloadedLoggerPoint { DateTime = logDateTime, Data1 = conv1, Raw1 = (uint)raw1, Data2 = conv2, Raw2 = (uint)raw2 });
                                }
                                else
                                {
                                    //two channels
                                    int raw1 = ((data.Result.LoggedPointsRaw[index + 2] << 8) + data.Result.LoggedPointsRaw[index + 3]) >> 3;
                                    // For other two-channel rows the words are taken in reverse:
                                    // the second word goes with calibration 0 and the first with
                                    // calibration 1.
                                    double conv1 = SelmetraDataHandler.ConvertFromRaw(raw1, dataHandler.ConvertCalibrationChannelsToMk8Channels(calibrations[0].ChannelType), calibrations[0]);

                                    int raw2 = ((data.Result.LoggedPointsRaw[index] << 8) + data.Result.LoggedPointsRaw[index + 1]) >> 3;
                                    double conv2 = SelmetraDataHandler.ConvertFromRaw(raw2, dataHandler.ConvertCalibrationChannelsToMk8Channels(calibrations[1].ChannelType), calibrations[1]);

                                    loggerData.Add(new DownloadedLoggerPoint { DateTime = logDateTime, Data1 = conv1, Raw1 = (uint)raw1, Data2 = conv2, Raw2 = (uint)raw2 });
                                }
                            }
                            else
                            {
                                //three channels
                                int raw1 = ((data.Result.LoggedPointsRaw[index + 4] << 8) + data.Result.LoggedPointsRaw[index + 5]) >> 3;
                                // Three-channel rows are reversed as well: the third word goes
                                // with calibration 0, the second with calibration 1 and the first
                                // with calibration 2.
                                double conv1 = SelmetraDataHandler.ConvertFromRaw(raw1, dataHandler.ConvertCalibrationChannelsToMk8Channels(calibrations[0].ChannelType), calibrations[0]);

                                int raw2 = ((data.Result.LoggedPointsRaw[index + 2] << 8) + data.Result.LoggedPointsRaw[index + 3]) >> 3;
                                double conv2 = SelmetraDataHandler.ConvertFromRaw(raw2, dataHandler.ConvertCalibrationChannelsToMk8Channels(calibrations[1].ChannelType), calibrations[1]);

                                int raw3 = ((data.Result.LoggedPointsRaw[index] << 8) + data.Result.LoggedPointsRaw[index + 1]) >> 3;
                                double conv3 = SelmetraDataHandler.ConvertFromRaw(raw3, dataHandler.ConvertCalibrationChannelsToMk8Channels(calibrations[2].ChannelType), calibrations[2]);

                                loggerData.Add(new DownloadedLoggerPoint { DateTime = logDateTime, Data1 = conv1, Raw1 = (uint)raw1, Data2 = conv2, Raw2 = (uint)raw2, Data3 = conv3, Raw3 = (uint)raw3 });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                // Valid even when no rows were decoded; the list then is empty.
                return new MK8Result<List<DownloadedLoggerPoint>> { Result = loggerData, IsValid = true };
            }

            return new MK8Result<List<DownloadedLoggerPoint>> { Result = null, IsValid = false };
        }

        /// <summary>
        /// Reads the user area and decodes it as system configuration records; the decoded object
        /// is returned only when the read is valid, otherwise the Result is null.
        /// </summary>
        public async Task<MK8Result<SystemConfigurationRecords>> GetUserArea(string serialNumber)
        {
            MK8ReadFromFtdiUserArea mk8ReadFromFtdiUser = new MK8ReadFromFtdiUserArea();
            MK8Result<byte[]> ftdiData = await mk8ReadFromFtdiUser.DoTask(serialNumber);

            SystemConfigurationRecords systemConfigurationRecords = new SystemConfigurationRecords();
            systemConfigurationRecords.Deserialize(ftdiData.Result);

            if (ftdiData.IsValid)
            {
                return new MK8Result<SystemConfigurationRecords> { Result = systemConfigurationRecords, IsValid = true };
            }

            return new MK8Result<SystemConfigurationRecords> { Result = null, IsValid = false };
        }
    }

    #endregion
}
