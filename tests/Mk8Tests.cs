/*
 * Drives SelmetraData's MK8 calls against the board held by StandInBoard and checks what each call
 * reads, writes and leaves alone. Most tests follow one pattern: read a value or record, change
 * it, write it, then read it again, often through a different overload from the one that wrote it.
 * Where a write must not spill over, the test takes a snapshot of raw flash with MK8ReadFromFlash
 * before the call and compares the same range afterwards. The board's loaded contents are the
 * fixed starting facts: serial, channel types, calibration records and logged points. The
 * constructor's reset must therefore run before any test touches the board.
 */
using IMC.ATE.MKVIIIConnection;
using Selmetra.MK8;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The MK8 jobs through SelmetraData and the board stand-in. The board is one static instance,
    /// so these tests share a collection and run one at a time, each on a freshly loaded board.
    /// </summary>
    [Collection("Board")]
    public class Mk8Tests
    {
        /// <summary>
        /// Every call addresses the board by this serial. Any other serial makes even a read come
        /// back invalid, as MissingBoardOrUnknownSerialGivesInvalidResults shows.
        /// </summary>
        private const string Serial = "MK8A0001";
        /// <summary>
        /// xUnit builds a new Mk8Tests for each test, so each test gets its own SelmetraData. The
        /// only state carried between tests is the board's, which the constructor clears.
        /// </summary>
        private readonly SelmetraData device = new SelmetraData();

        public Mk8Tests()
        {
            // Without this reset, one test's writes to flash, sync data or logging start would
            // change the starting values the next test asserts against. A board left with Attached
            // set to false would also make every later call invalid.
            StandInBoard.Reset();
        }

        private async Task<byte[]> ReadFlash(int eeprom, int pointer, int length)
        {
            // The request is five bytes: the EEPROM number, the pointer as high byte then low
            // byte, and the length as high byte then low byte, so both must fit in 16 bits. For
            // example, pointer 33040 (0x8110) goes out as 0x81, 0x10, and length 1024 goes out as
            // 0x04, 0x00. The task's Result is the bytes read.
            return (await new MK8ReadFromFlash().DoTask(Serial, new byte[] { (byte)eeprom, (byte)(pointer >> 8), (byte)pointer, (byte)(length >> 8), (byte)length })).Result;
        }

        private async Task<ChannelCalibrationData> ReadCalibration(Mk8ChannelTypes channelType, int channelNumber)
        {
            // Asserting IsValid here makes a failed read fail at the read itself, rather than
            // later as a null reference or an invalid cast in the caller.
            MK8Result<ChannelCalibrationData> result = await device.GetCalibration(Serial, channelType, channelNumber);
            Assert.True(result.IsValid);
            return result.Result;
        }

        /// <summary>
        /// Writes the config at the linear channel 2's display table and reads it back as the type.
        /// </summary>
        private async Task<ChannelCalibrationData> WriteAndReadBack(ChannelCalibrationData config, Mk8ChannelTypes channelType)
        {
            // Whatever calibration type is passed, it is pinned to channel 2 and to EEPROM 1 at
            // 33040. That is the display table position the linear channel 2 reports when read, so
            // every type lands where the board's channel setup already points.
            config.ChannelNumber = 2;
            config.DisplayTableEeprom = 1;
            config.DisplayTablePointer = 33040;
            // The write's Result must be true. The read that follows passes the wanted channel
            // type, which decides which config class comes back for the caller's cast.
            Assert.True((await device.SetCalibration(Serial, config)).Result);
            return await ReadCalibration(channelType, 2);
        }

        [Fact]
        public async Task FindsTheBoardAndReadsVersionAndCurrentValues()
        {
            // GetConnectedDeviceSN needs no serial; it reports the attached board's serial, which
            // the later calls in this test then use.
            MK8Result<string> found = await device.GetConnectedDeviceSN();

            Assert.True(found.IsValid);
            Assert.Equal(Serial, found.Result);
            Assert.Equal("6.02.14", (await device.GetVersion(found.Result)).Result);
            // GetCurrentValue gives one raw count per active channel. These are the same three raw
            // counts every logged point carries in DownloadLoggedDataGivesTimedCalibratedReadings.
            Assert.Equal(new[] { 2048, 1800, 1200 }, (await device.GetCurrentValue(found.Result)).Result);
        }

        [Fact]
        public async Task MissingBoardOrUnknownSerialGivesInvalidResults()
        {
            // The board is still attached at this point, so the invalid result comes from the
            // serial alone.
            Assert.False((await device.GetVersion("NOSUCHSN")).IsValid);

            // Detaching affects only this test, since the next test's constructor resets the
            // board.
            StandInBoard.Attached = false;

            // Each call reports a missing board through IsValid being false rather than by
            // throwing, which lets these asserts run one after another.
            Assert.False((await device.GetConnectedDeviceSN()).IsValid);
            Assert.False((await device.GetCurrentValue(Serial)).IsValid);
            Assert.False((await device.GetUserArea(Serial)).IsValid);
            Assert.False((await device.GetSyncData(Serial)).IsValid);
        }

        [Fact]
        public async Task RadioFrequencyIsReadSetResetAndKeyed()
        {
            Tuningdata tuning = new Tuningdata();
            Moduledata module = (await device.GetFrequency(Serial)).Result;
            // GetClosestFrequency maps the module's reading to the nearest table entry, so the
            // module need not sit exactly on an entry's divisor to be recognised.
            Assert.Equal(433920000, tuning.GetClosestFrequency(module).TargetFrequency);

            // The module sits 37 above its table entry; the new setting keeps that offset.
            Tuningdata selected = tuning.TuningDataTable.First(w => w.TargetFrequency == 434075000);
            Assert.True((await device.SetFrequency(Serial, selected, true)).Result);
            module = (await device.GetFrequency(Serial)).Result;
            Assert.Equal(434075000, tuning.GetClosestFrequency(module).TargetFrequency);
            // After the change, the module's tuning number is the new entry's divisor plus the
            // same 37 it was offset by before.
            Assert.Equal(selected.FrequencyDivisor + 37, module.TuningNumber);

            byte[] raw = (await device.GetFrequencyRaw(Serial)).Result;
            // The raw read is six bytes: the module's F0, F1 and F2, then a fixed byte, then the
            // selected entry's Code, then another fixed byte.
            Assert.Equal(new byte[] { (byte)module.F0, (byte)module.F1, (byte)module.F2, 113, (byte)selected.Code, 10 }, raw);

            Tuningdata reset = tuning.TuningDataTable.First(w => w.TargetFrequency == 433920000);
            // Unlike SetFrequency, ResetFrequency drops the module's offset: the tuning number
            // read back equals the entry's divisor exactly.
            Assert.True((await device.ResetFrequency(Serial, reset)).Result);
            Assert.Equal(reset.FrequencyDivisor, (await device.GetFrequency(Serial)).Result.TuningNumber);

            // Keying the carrier on and off is checked only for success; nothing read afterwards
            // shows it.
            Assert.True((await device.TurnOnCarrier(Serial)).Result);
            Assert.True((await device.TurnOffCarrier(Serial)).Result);
        }

        [Fact]
        public async Task PT100GainCurrentClampAndLightIndicatorReadBackWhatWasWritten()
        {
            // A freshly reset board starts at a gain of 1.0, so the 2.5 read back can only come
            // from the write.
            Assert.Equal(1.0f, (await device.GetPT100Gain(Serial)).Result.Gain);
            Assert.True((await device.SetPT100Gain(Serial, new PT100Gain { Gain = 2.5f })).Result);
            Assert.Equal(2.5f, (await device.GetPT100Gain(Serial)).Result.Gain);

            // All three enum fields are set and then checked one by one after the read, so a field
            // dropped by either the write or the read would show.
            CurrentClampConfiguration clamp = new CurrentClampConfiguration { SensorType = CurrentClampSensorType.THREE_SINGLE_PHASE, OperationMode = CurrentClampOperationMode.INSTANTANEOUS, Events = CurrentClampEvents.DISABLED };
            Assert.True((await device.SetCurrentClampConfiguration(Serial, clamp)).Result);
            CurrentClampConfiguration readClamp = (await device.GetCurrentClampConfiguration(Serial)).Result;
            Assert.Equal(CurrentClampSensorType.THREE_SINGLE_PHASE, readClamp.SensorType);
            Assert.Equal(CurrentClampOperationMode.INSTANTANEOUS, readClamp.OperationMode);
            Assert.Equal(CurrentClampEvents.DISABLED, readClamp.Events);

            // The light indicator setup is written and read as raw bytes and must come back
            // unchanged.
            Assert.True((await device.SetLightIndicatorSetup(Serial, new byte[] { 3, 7, 9 })).Result);
            Assert.Equal(new byte[] { 3, 7, 9 }, (await device.GetLightIndicatorSetup(Serial)).Result);
        }

        [Fact]
        public async Task DeviceParametersAndUserAreaDescribeTheBoard()
        {
            // GetDeviceParameters returns display lines, so these asserts match whole lines or
            // line prefixes of the formatted text.
            List<string> parameters = (await device.GetDeviceParameters(Serial)).Result;

            Assert.Contains("Serial Number: MK8A0001", parameters);
            Assert.Contains("Transmit Interval: 60 s (59 watchdog periods)", parameters);
            Assert.Contains("Active Channels: 3", parameters);
            Assert.Contains(parameters, line => line.StartsWith("Channel 2: Linear"));
            // The user area is a separate read; on the loaded board its WatchdogTime is 1024.
            Assert.Equal(1024, (await device.GetUserArea(Serial)).Result.WatchdogTime);
        }

        [Fact]
        public async Task SetAlarmValuesWritesOneChannelPageThatTheLoggingSetupShows()
        {
            AllPages before = (await device.GetLoggingSetup(Serial)).Result;
            // The setup has four channel pages, although the board reports three active channels.
            // Each page has an A and a B slot: channels 0 and 1 sit on page 0, and the linear
            // channel 2 sits in page 1's slot A.
            Assert.Equal(4, before.ChannelPages.Count);
            Assert.Equal(Mk8ChannelTypes.Thermistor, before.ChannelPages[0].SetupA.ChannelHardwareType);
            Assert.Equal(Mk8ChannelTypes.Humidity, before.ChannelPages[0].SetupB.ChannelHardwareType);
            Assert.Equal(Mk8ChannelTypes.Linear, before.ChannelPages[1].SetupA.ChannelHardwareType);

            ChannelPage page = before.ChannelPages[1];
            // Only the AlarmPersists flag is added; the page's other configuration bits start at
            // zero.
            page.SetupA.Configuration |= ChannelConfiguration.AlarmPersists;
            // The second argument goes with the page being written: 256 here for page 1, while
            // page 0 is written with 128 in the tests below.
            Assert.True((await device.SetAlarmValues(Serial, 256, 0, page)).Result);

            AllPages after = (await device.GetLoggingSetup(Serial)).Result;
            // Afterwards the configuration is exactly AlarmPersists, so the flag was stored
            // without setting any other bit.
            Assert.Equal(ChannelConfiguration.AlarmPersists, after.ChannelPages[1].SetupA.Configuration);
            Assert.Equal(Mk8ChannelTypes.Linear, after.ChannelPages[1].SetupA.ChannelHardwareType);
            // Page 0's configuration stays zero, which shows the call wrote only the page it was
            // given.
            Assert.Equal((ChannelConfiguration)0, after.ChannelPages[0].SetupA.Configuration);
        }

        [Fact]
        public async Task SyncDataChangesAreWrittenWithAMatchingChecksum()
        {
            // The loaded board's sync data is the baseline: transmit ID 1001, a 60 s transmit
            // interval and logging switched on.
            SyncData syncData = (await device.GetSyncData(Serial)).Result;
            Assert.Equal(1001, syncData.TransmitId);
            Assert.Equal(Mk8TransmitInterval.TX_60_s, syncData.TransmitInterval);
            Assert.True(syncData.LoggingEnabled);

            syncData.TransmitId = 4000;
            syncData.TransmitInterval = Mk8TransmitInterval.TX_120_s;
            syncData.AlarmIconFlashRate = Mk8AlarmFlashRate.HALF_HZ;
            syncData.CalibrationMode = true;
            syncData.LoggingEnabled = false;
            syncData.LoggingInterval = 5415;
            Assert.True((await device.SetSyncData(Serial, syncData)).Result);

            SyncData written = (await device.GetSyncData(Serial)).Result;
            Assert.Equal(4000, written.TransmitId);
            Assert.Equal(Mk8TransmitInterval.TX_120_s, written.TransmitInterval);
            // The raw transmit interval field is derived from the enum on write: TX_120_s is
            // stored as 117, just as 60 s shows as 59 watchdog periods in the device parameter
            // lines.
            Assert.Equal(117, written.DeviceParameters.BasicDeviceSetup.TransmitIntervalRaw);
            Assert.Equal(Mk8AlarmFlashRate.HALF_HZ, written.AlarmIconFlashRate);
            Assert.True(written.CalibrationMode);
            Assert.False(written.LoggingEnabled);
            Assert.Equal(5415, written.LoggingInterval);
            // The test never sets the UTC offset, so SetSyncData fills it from the host's local
            // time zone at the moment of the write.
            Assert.Equal((int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes, written.UTCOffsetMins);
            // The logging interval is also written into ExtendedLoggerInfo in seconds, so both
            // views of the interval agree after the write.
            Assert.Equal(5415u, written.DeviceParameters.ExtendedLoggerInfo.LoggingIntervalSeconds);

            DeviceParameters parameters = written.DeviceParameters;
            // The host setup checksum covers the basic setup, the extended logger info, the host
            // setup and both channel setup lists. Recomputing it with the same helper over what
            // was read back must give the stored value, so the write recalculated it after
            // changing those fields.
            Assert.Equal(SelmetraDataHandler.CalculateHostSetupChecksum(parameters.BasicDeviceSetup, parameters.ExtendedLoggerInfo, parameters.HostSetup, parameters.ChannelSetups, parameters.ChannelLoggingSetups), parameters.HostSetup.Checksum);
        }

        [Fact]
        public async Task GetCalibrationReadsTheBoardsRecordsThroughEachOverload()
        {
            ThreePointCalibrationConfig thermistor = (ThreePointCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Thermistor, 0);
            Assert.Equal(CalibrationChannelTypes.Thermistor, thermistor.ChannelType);
            // These values are the thermistor's record on the loaded board. Its raw counts fall as
            // temperature rises: 1200 at 40 and 2900 at 0.
            Assert.Equal(new double[] { 40, 20, 0, 10 }, new[] { thermistor.CalH, thermistor.CalM, thermistor.CalL, thermistor.LoadResistance });
            Assert.Equal(new[] { 1200, 2048, 2900 }, new[] { thermistor.RawH, thermistor.RawM, thermistor.RawL });
            // The serial is compared by prefix, since the value read from the record may carry
            // characters past the text.
            Assert.StartsWith("TH-0001", thermistor.HardwareSerial);
            Assert.Equal(0, thermistor.DisplayTablePointer);

            SyncData syncData = (await device.GetSyncData(Serial)).Result;
            // This overload takes no channel type; it works from the device parameters already
            // read, where channel 2 is set up as linear.
            LinearCalibrationConfig linear = (LinearCalibrationConfig)(await device.GetCalibration(Serial, 2, syncData.DeviceParameters)).Result;
            Assert.Equal(200, linear.Offset);
            Assert.Equal(0.05, linear.Gain);
            Assert.Equal(33040, linear.DisplayTablePointer);

            AllPages allPages = (await device.GetLoggingSetup(Serial)).Result;
            // This overload takes the type and the logging setup already read, in which channel 1
            // sits in page 0's slot B.
            ThreePointCalibrationConfig humidity = (ThreePointCalibrationConfig)(await device.GetCalibration(Serial, Mk8ChannelTypes.Humidity, 1, allPages)).Result;
            Assert.Equal(50, humidity.CalM);
            Assert.Equal(new[] { 80, 20 }, new[] { humidity.HighAlarm, humidity.LowAlarm });

            // A filler channel has no record, and channel 20 is on no page the board has.
            Assert.False((await device.GetCalibration(Serial, Mk8ChannelTypes.FillerChannel, 3)).IsValid);
            Assert.False((await device.GetCalibration(Serial, Mk8ChannelTypes.Thermistor, 20)).IsValid);
        }

        [Fact]
        public async Task SetCalibrationForEveryChannelIsReadBackWithItsDisplayTable()
        {
            ThreePointCalibrationConfig thermistor = (ThreePointCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Thermistor, 0);
            ThreePointCalibrationConfig humidity = (ThreePointCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Humidity, 1);
            LinearCalibrationConfig linear = (LinearCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Linear, 2);
            // Two snapshots bracket the write: the first 1024 bytes of EEPROM 0, and a 256-byte
            // block of EEPROM 1 at 49536. Both are compared again after the write.
            byte[] setupBefore = await ReadFlash(0, 0, 1024);
            byte[] afterBlockBefore = await ReadFlash(1, 49536, 256);

            thermistor.CalM = 21.5;
            humidity.RawM = 1850;
            linear.Gain = 0.1;
            // The list is not in channel order, so the write must place each record by the channel
            // number it carries, not by its position in the list.
            Assert.True((await device.SetCalibration(Serial, new List<ChannelCalibrationData> { linear, thermistor, humidity })).Result);

            Assert.Equal(21.5, ((ThreePointCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Thermistor, 0)).CalM);
            Assert.Equal(1850, ((ThreePointCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Humidity, 1)).RawM);
            Assert.Equal(0.1, ((LinearCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Linear, 2)).Gain);

            // The linear display table holds (raw - 200) * 0.1 for every raw count.
            byte[] linearTable = await ReadFlash(1, 33040, 16);
            // The first float is raw 0: (0 − 200) × 0.1 = −20. The next four bytes are raw 1: (1 −
            // 200) × 0.1 = −19.9.
            Assert.Equal(-20f, BitConverter.ToSingle(linearTable, 0));
            Assert.Equal(-19.9f, BitConverter.ToSingle(linearTable, 4));

            // Writing all three calibrations leaves these 1024 bytes of EEPROM 0 exactly as they
            // were.
            Assert.Equal(setupBefore, await ReadFlash(0, 0, 1024));
            // Only bytes 24 to 255 of the block are compared; its first 24 bytes are left out of
            // the check.
            Assert.Equal(SelmetraDataHandler.GetSubArray(afterBlockBefore, 24, 232), SelmetraDataHandler.GetSubArray(await ReadFlash(1, 49536, 256), 24, 232));
        }

        [Fact]
        public async Task SetCalibrationOfOneChannelKeepsTheDataAroundIt()
        {
            ThreePointCalibrationConfig humidity = (ThreePointCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Humidity, 1);
            // These snapshots cover two regions the humidity write must not touch: 136 bytes at
            // 16384 and 112 bytes at 33040.
            byte[] beforeTable = await ReadFlash(1, 16384, 136);
            byte[] afterRecord = await ReadFlash(1, 33040, 112);
            List<int> reported = new List<int>();

            humidity.CalH = 95;
            // The serial is 18 characters long; it is read back cut to its first 16.
            humidity.HardwareSerial = "HU-0001-2026-REV-B";
            // The Progress helper collects every value SetCalibration reports during this
            // single-channel write.
            Assert.True((await device.SetCalibration(Serial, humidity, new Progress(reported))).Result);

            ThreePointCalibrationConfig written = (ThreePointCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Humidity, 1);
            Assert.Equal(95, written.CalH);
            Assert.Equal("HU-0001-2026-REV", written.HardwareSerial);
            Assert.Equal(beforeTable, await ReadFlash(1, 16384, 136));
            Assert.Equal(afterRecord, await ReadFlash(1, 33040, 112));
            // Reports end at 100, and there are more than 100 of them.
            Assert.Equal(100, reported.Last());
            Assert.True(reported.Count > 100);
        }

        [Fact]
        public async Task SetCalibrationOneBytePastAPageStartKeepsTheByteBefore()
        {
            ThreePointCalibrationConfig thermistor = (ThreePointCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Thermistor, 0);
            ThreePointCalibrationConfig humidity = (ThreePointCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Humidity, 1);
            LinearCalibrationConfig linear = (LinearCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Linear, 2);
            // The table bytes the handler builds for this thermistor serve as the expected
            // contents wherever its display table gets written.
            byte[] table = new SelmetraDataHandler().CreateCalibrationTables(thermistor);
            // The single byte at 16384, just before the new table position, is kept so the test
            // can check that it survives.
            byte[] before = await ReadFlash(1, 16384, 1);

            // One channel, its display table at 16385.
            thermistor.DisplayTablePointer = 16385;
            Assert.True((await device.SetCalibration(Serial, thermistor)).Result);
            // Writing from 16385 leaves byte 16384 as it was, so a write that starts one byte into
            // a region keeps the byte before it.
            Assert.Equal(before, await ReadFlash(1, 16384, 1));
            // The first 16 bytes found at 16385 must be the first 16 bytes of the built table.
            Assert.Equal(SelmetraDataHandler.GetSubArray(table, 0, 16), await ReadFlash(1, 16385, 16));

            // Every channel, channel 0's display table moved to 1.
            before = await ReadFlash(1, 0, 1);
            ChannelPage page = (await device.GetLoggingSetup(Serial)).Result.ChannelPages[0];
            page.SetupA.DisplayTablePointer = 1;
            // Page 0 is written with 128 first, so the moved display table pointer is already in
            // the board's setup when the calibrations are written.
            Assert.True((await device.SetAlarmValues(Serial, 128, 0, page)).Result);
            Assert.True((await device.SetCalibration(Serial, new List<ChannelCalibrationData> { thermistor, humidity, linear })).Result);
            Assert.Equal(before, await ReadFlash(1, 0, 1));
            Assert.Equal(SelmetraDataHandler.GetSubArray(table, 0, 16), await ReadFlash(1, 1, 16));
        }

        [Fact]
        public async Task LinearLuxUvDigitalAndPlatinumCalibrationsReadBackWhatWasWritten()
        {
            LinearCalibrationConfig linear = (LinearCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Linear, 2);
            // Title and units come back padded with trailing '\0' characters, which are trimmed
            // before comparing.
            Assert.Equal(new[] { "Pressure", "kPa", "1" }, new[] { linear.Title.TrimEnd('\0'), linear.Units.TrimEnd('\0'), linear.DecimalPlace.ToString() });
            linear.Title = "Flow";
            // The units contain a non-ASCII character, so the round trip also covers how the
            // field's text is encoded.
            linear.Units = "m³/s";
            linear.DecimalPlace = 2;
            LinearCalibrationConfig writtenLinear = (LinearCalibrationConfig)await WriteAndReadBack(linear, Mk8ChannelTypes.Linear);
            Assert.Equal(new[] { "Flow", "m³/s", "2" }, new[] { writtenLinear.Title.TrimEnd('\0'), writtenLinear.Units.TrimEnd('\0'), writtenLinear.DecimalPlace.ToString() });

            // Every type but the precision thermocouple has a display table of the same size, so
            // each record lands where the linear channel's setup points.
            LuxCalibrationConfig lux = (LuxCalibrationConfig)await WriteAndReadBack(new LuxCalibrationConfig { ChannelType = CalibrationChannelTypes.Lux, HighAlarm = 900, LowAlarm = 10, Gain = 2.5, Offset = 30 }, Mk8ChannelTypes.Lux);
            Assert.Equal(new double[] { 900, 10, 2.5, 30 }, new double[] { lux.HighAlarm, lux.LowAlarm, lux.Gain, lux.Offset });

            UvCalibrationConfig uv = (UvCalibrationConfig)await WriteAndReadBack(new UvCalibrationConfig { ChannelType = CalibrationChannelTypes.Uv, Gain = 0.5, Offset = 12, Threshold = 300, UvDataView = 3 }, Mk8ChannelTypes.UV);
            Assert.Equal(new double[] { 0.5, 12, 300, 3 }, new double[] { uv.Gain, uv.Offset, uv.Threshold, uv.UvDataView });

            DigitalCalibrationConfig digital = (DigitalCalibrationConfig)await WriteAndReadBack(new DigitalCalibrationConfig { ChannelType = CalibrationChannelTypes.Digital, HighAlarm = 500, LowAlarm = 20 }, Mk8ChannelTypes.Digital);
            Assert.Equal(new[] { 500, 20 }, new[] { digital.HighAlarm, digital.LowAlarm });

            // Only the alarm limits of the platinum record are compared after the round trip.
            PlatinumCalibrationConfig platinum = (PlatinumCalibrationConfig)await WriteAndReadBack(new PlatinumCalibrationConfig { ChannelType = CalibrationChannelTypes.PT100, HighAlarm = 150, LowAlarm = -40, CalH = 100, RawH = 3000 }, Mk8ChannelTypes.Platinum);
            Assert.Equal(new[] { 150, -40 }, new[] { platinum.HighAlarm, platinum.LowAlarm });
        }

        [Fact]
        public async Task SetThreePointCalibrationWritesChannelZero()
        {
            ThreePointCalibrationConfig thermistor = (ThreePointCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Thermistor, 0);
            thermistor.CalH = 45;
            thermistor.LoadResistance = 12;
            thermistor.LowAlarm = -10;

            // SetThreePointCalibration is checked by reading back channel 0, the thermistor, and
            // comparing the three changed fields.
            Assert.True((await device.SetThreePointCalibration(Serial, thermistor)).Result);

            ThreePointCalibrationConfig written = (ThreePointCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Thermistor, 0);
            Assert.Equal(45, written.CalH);
            Assert.Equal(12, written.LoadResistance);
            Assert.Equal(-10, written.LowAlarm);
        }

        [Fact]
        public async Task PrecisionThermocoupleBoardKeepsOffsetsAndRecordsTogetherAndTablesApart()
        {
            // Reprogram channel page 0 as two precision thermocouples: offset tables and records
            // from EEPROM 0 at 1024, display tables at the start of EEPROMs 2 and 3.
            ChannelPage page = (await device.GetLoggingSetup(Serial)).Result.ChannelPages[0];
            // Slot A's offset table starts at 1024 and its record at 1280; slot B's offset table
            // starts at 1416 and its record at 1672. With 133-byte records, A's record ends at
            // 1412 and B's at 1804, all in EEPROM 0.
            page.SetupA = new DeviceSetupChannelRecord { ChannelNumber = 0, ChannelHardwareType = Mk8ChannelTypes.Precision_TC_TypeT, DisplayTableEEPROM = 2, OffsetTableEEPROM = 0, OffsetTablePointer = 1024 };
            page.SetupB = new DeviceSetupChannelRecord { ChannelNumber = 1, ChannelHardwareType = Mk8ChannelTypes.Precision_TC_TypeT, DisplayTableEEPROM = 3, OffsetTableEEPROM = 0, OffsetTablePointer = 1416 };
            page.HostA = new HostSetupChannelRecord { CalibrationRecordEEPROM = 0, CalibrationRecordPointer = 1280, CalibrationRecordLength = 133 };
            page.HostB = new HostSetupChannelRecord { CalibrationRecordEEPROM = 0, CalibrationRecordPointer = 1672, CalibrationRecordLength = 133 };
            // The reprogrammed page 0 is written with 128 before any calibration, so the
            // calibration write finds these types and pointers on the board.
            Assert.True((await device.SetAlarmValues(Serial, 128, 0, page)).Result);
            // This write request names EEPROM 0 at pointer 0x0700 (1792) and carries 128 bytes
            // counting 0 to 127. It fills 1792 to 1919 with a pattern that a write running past
            // B's record would disturb.
            await new MK8WriteToFlash().DoTask(Serial, new byte[] { 0, 0x07, 0x00, 0, 1 }.Concat(Enumerable.Range(0, 128).Select(s => (byte)s)).ToArray());
            // The 112 bytes from 1808 to 1919 lie just past B's record and must be the same after
            // the calibration write.
            byte[] afterBlockBefore = await ReadFlash(0, 1808, 112);

            List<ChannelCalibrationData> calibrations = new List<ChannelCalibrationData>();
            for (int channel = 0; channel < 2; channel++)
            {
                // CountAt0 differs by channel, 100 and 101, so each channel's display table can be
                // told apart by where it reads zero.
                calibrations.Add(new PrecisionThermocoupleCalibrationConfig { ChannelNumber = channel, ChannelType = CalibrationChannelTypes.PrecisionTc, HardwareSerial = "", LowAlarm = -20, CountAt0 = 100 + channel, CountAtHigh = 4100, uvCalibration = 1234, CalL = 0, CalM = 50, CalH = 100, MeasuredL = 0.1, MeasuredM = 50.2, MeasuredH = 99.9 });
            }

            Assert.True((await device.SetCalibration(Serial, calibrations)).Result);

            for (int channel = 0; channel < 2; channel++)
            {
                PrecisionThermocoupleCalibrationConfig written = (PrecisionThermocoupleCalibrationConfig)await ReadCalibration(Mk8ChannelTypes.Precision_TC_TypeT, channel);
                Assert.Equal(100 + channel, written.CountAt0);
                Assert.Equal(4100, written.CountAtHigh);
                Assert.Equal(99.9, written.MeasuredH);
                Assert.Equal(-20, written.LowAlarm);
                // Each channel's display table EEPROM reads back as 2 or 3, matching how slots A
                // and B were set up.
                Assert.Equal(2 + channel, written.DisplayTableEeprom);
            }

            // Display tables are 16384 floats from raw -8192; raw 100 on channel 0 reads 0 degrees.
            Assert.Equal(0f, BitConverter.ToSingle(await ReadFlash(2, (8192 + 100) * 4, 4), 0));
            // Channel 1's CountAt0 is 101, so its zero sits at float index 8192 + 101, which is
            // byte 33172 of EEPROM 3. Channel 0's zero sits at byte 33168 of EEPROM 2.
            Assert.Equal(0f, BitConverter.ToSingle(await ReadFlash(3, (8192 + 101) * 4, 4), 0));
            // The block after slot B's record is unchanged, so writing offset tables and records
            // to EEPROM 0 did not reach 1808.
            Assert.Equal(afterBlockBefore, await ReadFlash(0, 1808, 112));

            // With slot B hidden only channel 0 is written, though both calibrations are passed.
            page.SetupB.Configuration = ChannelConfiguration.HiddenChannel;
            // For the write with slot B hidden, only the calls' success is checked.
            Assert.True((await device.SetAlarmValues(Serial, 128, 0, page)).Result);
            Assert.True((await device.SetCalibration(Serial, calibrations)).Result);
        }

        [Fact]
        public async Task DownloadLoggedDataGivesTimedCalibratedReadings()
        {
            AllPages allPages = (await device.GetLoggingSetup(Serial)).Result;
            // The logger start time is converted to a DateTime so each point's expected time can
            // be worked out from it.
            DateTime start = SelmetraDataHandler.ConvertTimeToDateTime(allPages.SettingPages.LoggerInfo.LoggerStartTime);

            List<DownloadedLoggerPoint> points = (await device.DownloadLoggedData(Serial)).Result;

            // The board was started five intervals ago, and takes a sixth reading when it is found.
            Assert.Equal(6, points.Count);
            for (int i = 0; i < points.Count; i++)
            {
                // Point i is stamped exactly i minutes after the start, so consecutive points are
                // one minute apart.
                Assert.Equal(start.AddMinutes(i), points[i].DateTime);
                // Each value follows from the board's calibration records. Raw 2048 is the
                // thermistor's RawM, giving its CalM of 20. Raw 1200 on the linear channel gives
                // (1200 − 200) × 0.05 = 50.
                Assert.Equal(new double?[] { 20, 50, 50 }, new[] { points[i].Data1, points[i].Data2, points[i].Data3 });
                Assert.Equal(new uint?[] { 2048, 1800, 1200 }, new[] { points[i].Raw1, points[i].Raw2, points[i].Raw3 });
            }
        }

        [Fact]
        public async Task StartLoggingStartsOnAWholeMinuteAboutThreeMinutesAhead()
        {
            DateTime now = DateTime.Now;
            // StartLogging writes a new start time to the board, which the logging setup read
            // below reports.
            Assert.True((await device.StartLogging(Serial, true)).Result);

            LoggerInfo loggerInfo = (await device.GetLoggingSetup(Serial)).Result.SettingPages.LoggerInfo;
            DateTime start = SelmetraDataHandler.ConvertTimeToDateTime(loggerInfo.LoggerStartTime);
            // The start lands on a whole minute, between two and three minutes after the call.
            Assert.Equal(0, start.Second);
            Assert.InRange(start, now.AddMinutes(2), now.AddMinutes(3));
            // LoggingMode reads 25 after the start has been set.
            Assert.Equal(25, loggerInfo.LoggingMode);
            // With the start still in the future there are no readings, so the download is valid
            // but empty.
            Assert.Empty((await device.DownloadLoggedData(Serial)).Result);

            // Moving the start two minutes into the past shows the three readings taken since.
            SyncData syncData = (await device.GetSyncData(Serial)).Result;
            // The start is moved through the sync data's logger info, and SetSyncData writes that
            // field to the board as well.
            syncData.DeviceParameters.LoggerInfo.LoggerStartTime = SelmetraDataHandler.ConvertStartTime(DateTime.Now.AddMinutes(-2));
            Assert.True((await device.SetSyncData(Serial, syncData)).Result);
            // Two one-minute intervals since the start give three points, just as five intervals
            // gave six in DownloadLoggedDataGivesTimedCalibratedReadings.
            Assert.Equal(3, (await device.DownloadLoggedData(Serial)).Result.Count);
        }

        [Fact]
        public void ConvertFromRawUsesEachConfigsOwnFields()
        {
            // A thermistor's raw count falls as the temperature rises: each side of the mid point
            // has its own segment.
            ThreePointCalibrationConfig thermistor = new ThreePointCalibrationConfig { CalL = 0, CalM = 20, CalH = 40, RawL = 2900, RawM = 2048, RawH = 1200 };
            // Raw 2474 is halfway between RawL 2900 and RawM 2048, so it reads halfway between 0
            // and 20, which is 10.
            Assert.Equal(10, SelmetraDataHandler.ConvertFromRaw(2474, Mk8ChannelTypes.Thermistor, thermistor));
            // Raw 1624 is halfway between RawM 2048 and RawH 1200, so it reads halfway between 20
            // and 40, which is 30.
            Assert.Equal(30, SelmetraDataHandler.ConvertFromRaw(1624, Mk8ChannelTypes.Thermistor, thermistor));

            // The zero offset at 21 °C lies halfway between the 20 °C and 22 °C offsets.
            DifferentialPressureCalibrationConfig differentialPressure = new DifferentialPressureCalibrationConfig { Offset = 100, Gain = 0.5, RefTemp = 21, ZeroOffset5 = 10, ZeroOffset6 = 20 };
            // With a zero offset of 15 at 21 °C, raw 1000 gives (1000 − 100 − 15) × 0.5 = 442.5.
            Assert.Equal((1000 - 100 - 15) * 0.5, SelmetraDataHandler.ConvertFromRaw(1000, Mk8ChannelTypes.Differential_Pressure, differentialPressure));
            // Read as 15 shorts, the offset table holds ZeroOffset5 (10) and ZeroOffset6 (20) at
            // positions 10 and 12, with zeros from the unset offsets elsewhere at even positions.
            // Each odd position holds the midpoint of its neighbours: 5 between 0 and 10, 15
            // between 10 and 20, and 10 between 20 and 0.
            Assert.Equal(new short[] { 0, 0, 0, 0, 0, 0, 0, 0, 0, 5, 10, 15, 20, 10, 0 }, Enumerable.Range(0, 15).Select(i => BitConverter.ToInt16(new SelmetraDataHandler().CreateOffsetTables(differentialPressure), i * 2)).ToArray());

            PrecisionThermocoupleCalibrationConfig thermocouple = new PrecisionThermocoupleCalibrationConfig { CountAt0 = 100, CountAtHigh = 4100, CalL = 0, CalH = 100 };
            // Raw 2100 sits halfway between CountAt0 100 and CountAtHigh 4100, so (2100 − 100) /
            // (4100 − 100) × 100 = 50, halfway between CalL and CalH.
            Assert.Equal(50, SelmetraDataHandler.ConvertFromRaw(2100, Mk8ChannelTypes.Precision_TC_TypeK, thermocouple));
            // For a digital channel the raw value comes back unchanged, even when a thermocouple
            // config is passed.
            Assert.Equal(-8192, SelmetraDataHandler.ConvertFromRaw(-8192, Mk8ChannelTypes.Digital, thermocouple));
        }

        [Fact]
        public void StartTimesAndBcdFieldsConvertBothWays()
        {
            DateTime time = new DateTime(2026, 12, 14, 10, 18, 0);
            // Start times count seconds: a time one whole day past the conversion's zero point
            // gives 86400.
            Assert.Equal(86400u, SelmetraDataHandler.ConvertStartTime(new DateTime(2000, 1, 2)));
            // Converting a whole-minute time there and back gives the same time.
            Assert.Equal(time, SelmetraDataHandler.ConvertTimeToDateTime(SelmetraDataHandler.ConvertStartTime(time)));
            // ToBCD packs each decimal digit into its own nibble, so 59 becomes 0x59.
            Assert.Equal(0x59, new SelmetraDataHandler().ToBCD(59));
            // Of the enum's values, 68 is nearest to the 60 s interval, so 60 is returned.
            Assert.Equal(60, SelmetraDataHandler.GetNearestEnumValue<Mk8TransmitInterval>(68));
        }

        /// <summary>
        /// Report adds each value to the list at once, on the calling thread.
        /// System.Progress&lt;T&gt; would post each report to the captured synchronisation context,
        /// so its list might not be complete when the awaited call returns.
        /// </summary>
        private class Progress : IProgress<int>
        {
            private readonly List<int> reported;

            public Progress(List<int> reported)
            {
                this.reported = reported;
            }

            public void Report(int value)
            {
                reported.Add(value);
            }
        }
    }
}
