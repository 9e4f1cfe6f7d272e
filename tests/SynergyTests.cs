/*
 * Tests SynergyTaskModel, MainDisplayModel and the calibration XML models against a
 * SynergyWebService that the constructor starts on a free loopback port and Dispose stops. Each
 * test therefore begins from the service's freshly loaded data. Calls go through the models'
 * public methods, and the asserts check either what the models return or the service's own Data
 * lists (audit entries, stored calibration values, uploads) directly. Credentials are built with a
 * Base64-encoded password. Calls that may show a message box are wrapped in CloseBoxes, so the box
 * is recorded and closed instead of blocking the test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Selmetra.MK8;
using Synergy.Management.Model;
using SynergyService;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Synergy model's jobs through its public calls, against the web service
    /// stand-in started afresh for each test on a free port at /ems/api/.
    /// </summary>
    public class SynergyTests : IDisposable
    {
        /// <summary>
        /// The running service; tests read and change its Data directly, to check or set what the
        /// models see.
        /// </summary>
        private readonly SynergyWebService service;
        private readonly int port;
        private readonly string url;
        /// <summary>
        /// Shared credentials of a user the service accepts;
        /// ValidateUser_AcceptsAUserWithThePermission shows this user holds the Calibrate
        /// permission.
        /// </summary>
        private readonly CredentialsRequest admin = Credentials("admin", "secret");

        public SynergyTests()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped at once
            // so the service can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The URL ends in a slash; the model's ServiceUrl is later compared against it with
            // that slash trimmed.
            url = string.Format("http://127.0.0.1:{0}/ems/api/", port);
            service = SynergyWebService.Start(url);
        }

        public void Dispose()
        {
            // Stopping the service here frees its port and listener before the next test starts
            // its own.
            service.Stop();
        }

        [Fact]
        public void CheckServiceConnection_AcceptsGoodCredentials()
        {
            var model = new SynergyTaskModel(admin, url);
            var captions = new List<string>();

            // CloseBoxes returns the call's result. No caption was recorded, so a good connection
            // shows no message box.
            Assert.Equal(UrlResult.OK, CloseBoxes(() => model.CheckServiceConnection(null), captions));
            Assert.Empty(captions);
        }

        [Fact]
        public void MainDisplayModel_ListsGroupsSitesGridsAndTheirSensors()
        {
            var display = new MainDisplayModel(url);

            Assert.Equal(new[] { "Laboratories", "Cold rooms" }, display.ListGroups().Select(g => g.Name));
            // The export tree adds parent IDs: the first group has none, and the second sits under
            // group 1.
            Assert.Equal(new int?[] { null, 1 }, display.ListGroupsForExportTree().Select(g => g.ParentID));
            Assert.Equal("North site", display.ListSites().Single().Name);
            Assert.Equal(new[] { "Grid A", "Grid B" }, display.ListSiteGrids(1).Select(g => g.Name));
            Assert.All(display.ListSiteGridsForExportTree(1), g => Assert.Equal(1, g.ParentID));

            // Group 2 holds a single sensor, whose serial matches the one GetTaskSensorData
            // reports for sensor 1.
            var sensor = display.ListGroupSensors(2).Single();
            Assert.Equal(1001, sensor.PhysicalID);
            Assert.Equal("MK8A0001", sensor.Serial);
            Assert.Equal(AlarmStatus.Green, sensor.Status);
            // The latest readings are joined into one line, each with its channel's units.
            Assert.Equal("4.2 C, 55 %RH, 1.20 V", sensor.LatestReadings);
            Assert.Equal(new DateTime(2025, 6, 30), sensor.CalibrationDueDate);
            Assert.Equal(300, sensor.LoggingInterval);
            // The Min listing keeps the name but leaves the readings and due date null.
            var min = display.ListGroupSensorsMin(2).Single();
            Assert.Equal("Cold room 1", min.Name);
            Assert.Null(min.LatestReadings);
            Assert.Null(min.CalibrationDueDate);

            Assert.Equal("Test rig 2", display.ListGridSensors(2).Single().Name);
            // With no argument, the Min grid listing returns both sensors, 1 and 2.
            Assert.Equal(new[] { 1, 2 }, display.ListGridSensorsMin().Select(s => s.ID));
        }

        [Fact]
        public void LatestReadings_AreRawInCalibrationMode()
        {
            var display = new MainDisplayModel(url);
            bool inCalibrationMode;

            // The out flag reports whether the sensor is in calibration mode, which decides the
            // reading format.
            Assert.Equal("4.2 C, 55 %RH, 1.20 V", display.GetLatestReadings(1, out inCalibrationMode));
            Assert.False(inCalibrationMode);

            Assert.True(display.SetCalibrationMode(admin, 1, true));
            // In calibration mode the same call returns raw counts instead of scaled values with
            // units.
            Assert.Equal("2101, 2260, 1200", display.GetLatestReadings(1, out inCalibrationMode));
            Assert.True(inCalibrationMode);
        }

        [Fact]
        public void GetCalibration_ReadsEachChannelTypeAndWritesAnAuditEntry()
        {
            var model = new SynergyTaskModel(admin, url);
            // Sensor 1 is the cold room and sensor 2 is the rig. The calibration calls take these
            // task data objects together with a zero-based channel index.
            var coldRoom = model.GetTaskSensorData(1);
            var rig = model.GetTaskSensorData(2);

            // The user and co-signer passed here appear in the audit entry; the later calls pass
            // null for both.
            var thermistor = model.GetThermisterCalibration(coldRoom, 0, "admin", "qa", ChannelType.THERMISTOR);
            Assert.Equal(CalibrationChannelTypes.Thermistor, thermistor.ChannelType);
            Assert.Equal("TH-0001", thermistor.HardwareSerial);
            Assert.Equal(new[] { 40, 20, 0.5, 10 }, new[] { thermistor.CalH, thermistor.CalM, thermistor.CalL, thermistor.LoadResistance });
            Assert.Equal(new[] { 3200, 2048, 900 }, new[] { thermistor.RawH, thermistor.RawM, thermistor.RawL });

            var humidity = model.GetHumidityCalibration(coldRoom, 1, null, null, ChannelType.HUMIDITY);
            Assert.Equal(new[] { 90.0, 50, 10 }, new[] { humidity.CalH, humidity.CalM, humidity.CalL });
            Assert.Equal(400, humidity.RawL);

            var linear = model.GetLinearCalibration(coldRoom, 2, null, null, ChannelType.LINEAR);
            // The stored offset 2.5 is rounded away from zero.
            Assert.Equal(3, linear.Offset);
            Assert.Equal(1.5, linear.Gain);
            Assert.Equal("Voltage", linear.Title);
            Assert.Equal("V", linear.Units);

            var platinum = model.GetPlatinumCalibration(rig, 0, null, null, ChannelType.PT100);
            Assert.Equal(CalibrationChannelTypes.PT100, platinum.ChannelType);
            Assert.Equal(100, platinum.ReferenceResistance);
            // Compared to seven decimal places, since the stored value need not equal the double
            // exactly.
            Assert.Equal(0.0039083, platinum.CoffA, 7);

            var thermocouple = model.GetThermocoupleCalibration(rig, 1, null, null, ChannelType.PRECISIONTC);
            Assert.Equal(new[] { 120, 7900, 4096 }, new[] { thermocouple.CountAt0, thermocouple.CountAtHigh, thermocouple.uvCalibration });
            // Compared to four decimal places, for the same reason as the coefficient above.
            Assert.Equal(99.8, thermocouple.MeasuredH, 4);

            var pressure = model.GetDPCalibration(rig, 2, null, null, ChannelType.DIFFPRESSURE);
            Assert.Equal(-4, pressure.Offset);
            Assert.Equal(0.25, pressure.Gain);
            // The pressure channel's zero offsets come back as eleven shorts, 1 to 11.
            Assert.Equal(Enumerable.Range(1, 11).Select(i => (short)i), pressure.ZeroOffsets);

            // The digital channel has no hardware serial and gets an empty string rather than
            // null.
            Assert.Equal("", model.GetDigitalCalibration(rig, 3, null, null, ChannelType.DIGITAL).HardwareSerial);
            // The filler call returns the sensor's transmit ID, which is 1002 for the rig.
            Assert.Equal(1002, model.GetFillerCalibration(rig, 3, null, null, ChannelType.FILLER1).TxID);

            // Each of the eight Get calls above writes one audit entry, and the entries follow
            // call order.
            Assert.Equal(8, service.Data.Audit.Count);
            // The audit text numbers the channel from one, so index 0 appears as Channel=1; a
            // co-signer adds a final line.
            Assert.Equal("Calibrating\nName=Cold room 1, SN=1001, Channel=1 THERMISTOR\nCo-signed by qa", service.Data.Audit[0].AuditText);
            // The second call passed a null user, and its entry is audited under this fixed name.
            Assert.Equal("Automated activity", service.Data.Audit[1].AuditUser);
            Assert.Equal("Calibrating\nName=Test rig 2, SN=1002, Channel=4 DIGITAL", service.Data.Audit[7].AuditText);
        }

        [Fact]
        public void UpdateCalibration_StoresEachChannelTypeWithAuditText()
        {
            var model = new SynergyTaskModel(admin, url);

            // Each update passes a zero-based channel index, while the stored rows use one-based
            // channel numbers, as Stored expects.
            Assert.True(model.UpdateThermisterCalibration(new ThreePointCalibrationConfig { HardwareSerial = "TH-0009", CalH = 41, LoadResistance = 10.5 }, "admin", "qa", "Cold room 1", 1, 1001, 0, "THERMISTOR"));
            model.UpdateHumidityCalibration(new ThreePointCalibrationConfig { RawL = 410 }, "admin", null, "Cold room 1", 1, 1001, 1, "HUMIDITY");
            model.UpdateDeafultCalibration(new LinearCalibrationConfig { Offset = 4, Gain = 2 }, "admin", null, "Cold room 1", 1, 1001, 2, "LINEAR");
            // The linear, lux and UV updates all target sensor 1's channel 3 Offset and Gain rows,
            // so each pair is checked before the next update overwrites it.
            Assert.Equal(new float?[] { 4, 2 }, new[] { Stored(1, 3, "Offset").Value, Stored(1, 3, "Gain").Value });
            model.UpdateDeafultCalibration(new LuxCalibrationConfig { Offset = 7, Gain = 2.5 }, "admin", null, "Cold room 1", 1, 1001, 2, "LUX");
            Assert.Equal(new float?[] { 7, 2.5f }, new[] { Stored(1, 3, "Offset").Value, Stored(1, 3, "Gain").Value });
            model.UpdateDeafultCalibration(new UvCalibrationConfig { Offset = -1, Gain = 3 }, "admin", null, "Cold room 1", 1, 1001, 2, "UV");
            Assert.Equal(new float?[] { -1, 3 }, new[] { Stored(1, 3, "Offset").Value, Stored(1, 3, "Gain").Value });
            model.UpdatePlatinumCalibration(new PlatinumCalibrationConfig { CoffC = -4.5e-12 }, "admin", null, "Test rig 2", 2, 1002, 0, "PT100");
            model.UpdateThermocoupleCalibration(new PrecisionThermocoupleCalibrationConfig { CountAtHigh = 8000 }, "admin", null, "Test rig 2", 2, 1002, 1, "PRECISIONTC");
            model.UpdateDPCalibration(new DifferentialPressureCalibrationConfig { ZeroOffset10 = 12 }, "admin", null, "Test rig 2", 2, 1002, 2, "DIFFPRESSURE");

            // Text fields are stored in AlternativeValue, which leaves the numeric Value null.
            Assert.Equal("TH-0009", Stored(1, 1, "HardwareSerialNumber").AlternativeValue);
            Assert.Null(Stored(1, 1, "HardwareSerialNumber").Value);
            Assert.Equal(new float?[] { 41, 10.5f }, new[] { Stored(1, 1, "HighCalibration").Value, Stored(1, 1, "LoadResK").Value });
            Assert.Equal(410, Stored(1, 2, "LowRaw").Value);
            // Stored values are floats, so the double −4.5e-12 is compared as a float.
            Assert.Equal(-4.5e-12f, Stored(2, 1, "CoefC").Value);
            Assert.Equal(8000, Stored(2, 2, "CountAtµV").Value);
            // ZeroOffset10 is stored under the ZeroOffset_30C description.
            Assert.Equal(12, Stored(2, 3, "ZeroOffset_30C").Value);

            // The eight updates give eight audit entries in call order, each starting with
            // "Synchronised".
            Assert.Equal(8, service.Data.Audit.Count);
            Assert.Equal("Synchronised\nName=Cold room 1, SN=1001, Channel=1 THERMISTOR\nCo-signed by qa", service.Data.Audit[0].AuditText);
            Assert.Equal("Synchronised\nName=Test rig 2, SN=1002, Channel=3 DIFFPRESSURE", service.Data.Audit[7].AuditText);
        }

        [Fact]
        public void CalibrationTables_DescriptionsDefaultsValuesAuditAndDueDate()
        {
            var model = new SynergyTaskModel(admin, url);

            // Description ID 15 is Gain, the ID the re-read below relies on.
            Assert.Equal("Gain", model.GetCalibrationDescriptionTable().Single(d => d.CalibrationDescriptionId == 15).CalibrationDescription);
            Assert.Equal(1, model.GetDefaultCalibrationData().Single(d => d.SensorChannelType == 5 && d.CalibrationDescription == "Gain").Value);

            var values = model.GetCalData(new List<int> { 1 });
            // Sensor 1 has 20 stored calibration values across its channels.
            Assert.Equal(20, values.Count);
            var gain = values.Single(v => v.ChannelNumber == 3 && v.CalibrationDescription == "Gain");
            Assert.Equal("Cold room 1", gain.SensorName);
            // SensorChannelType holds the channel type as its integer value.
            Assert.Equal((int)ChannelType.LINEAR, gain.SensorChannelType);
            Assert.Equal(1.5f, gain.Value);

            gain.Value = 1.75f;
            // The edited row is sent back as a list. The re-read finds it by description ID 15,
            // which ties that ID to the Gain row.
            Assert.True(model.UpdateCalibrationData(new List<SensorChannelCalibrationData> { gain }));
            Assert.Equal(1.75f, model.GetCalData(new List<int> { 1 }).Single(v => v.ChannelNumber == 3 && v.CalibrationDescriptionId == 15).Value);

            // Each string becomes one audit entry with a '|' appended, and the user comes from the
            // model's credentials.
            var trail = model.GenerateAuditInformation("Calibration edited", new List<string> { "Gain=1.75", "Offset=0" });
            Assert.Equal(new[] { "Gain=1.75|", "Offset=0|" }, trail.Select(a => a.AdditionalInfo));
            Assert.All(trail, a => Assert.Equal("admin", a.AuditUser));
            Assert.True(model.UpdateCalibrationAudit(trail));
            // The calibration audit gets one row per entry, each carrying the shared activity
            // name.
            Assert.Equal(new[] { "Calibration edited", "Calibration edited" }, service.Data.CalibrationAudit.Select(a => a.ActivityName));

            Assert.True(model.UpdateCalibrationDueDate(new List<int> { 1 }));
            // The due date becomes one year from today. Sensor 1 is read back through group 2, the
            // group it is listed in.
            Assert.Equal(DateTime.Today.AddYears(1), new MainDisplayModel(url).ListGroupSensors(2).Single().CalibrationDueDate);
        }

        [Fact]
        public void SensorFacts_TaskDataAlarmLevelsSR2AndSerialReplacement()
        {
            var model = new SynergyTaskModel(admin, url);

            var sensor = model.GetTaskSensorData(1);
            Assert.Equal(1001, sensor.TxID);
            Assert.Equal("MK8A0001", sensor.Serial);
            // Sensor 1 has three typed channels; the fourth reads as Unknown.
            Assert.Equal(new[] { ChannelType.THERMISTOR, ChannelType.HUMIDITY, ChannelType.LINEAR, ChannelType.Unknown }, new[] { sensor.ChannelType0, sensor.ChannelType1, sensor.ChannelType2, sensor.ChannelType3 });
            Assert.Equal(300, sensor.LogInterval);

            // For sensor 1, channel 1, the high alarm is enabled at 80 and the low alarm is
            // disabled.
            var alarms = model.GetAlarmLevels(1, 1);
            Assert.Equal(80, alarms.High);
            Assert.True(alarms.HighEnabled);
            Assert.False(alarms.LowEnabled);

            // Addresses come back as host:port strings, in the service's order.
            Assert.Equal(new[] { "192.168.10.21:4001", "192.168.10.22:4001" }, model.GetSR2Addresses(1));

            // Replacing the serial also sets the sensor's status text, naming the old serial, and
            // writes a single audit entry naming both serials.
            Assert.True(model.UpdateHardwareSerialNumber(sensor, "MK8A0099", "admin", null));
            Assert.Equal("MK8A0099", model.GetTaskSensorData(1).Serial);
            Assert.Equal("Replaced SN MK8A0001", service.Data.Sensors[0].StatusText);
            Assert.Equal("Replaced SN MK8A0001 with SN MK8A0099\nName=Cold room 1", service.Data.Audit.Single().AuditText);
        }

        [Fact]
        public void InsertSensorData_UploadsRowsAndTheCompletionAudit()
        {
            var model = new SynergyTaskModel(admin, url);
            var sensor = model.GetTaskSensorData(1);
            var from = new DateTime(2025, 1, 2, 3, 4, 0, DateTimeKind.Utc);
            // Nulls mark channels with no reading: the second row has a third value, and the first
            // row has neither.
            var rows = new[]
            {
                new SensorChannelData(1, 1001, from, 4.5f, 55, null, null),
                new SensorChannelData(1, 1001, from.AddMinutes(5), 4.75f, 56, 1.25f, null)
            };

            Assert.True(model.InsertSensorData(sensor, rows));
            // Uploaded rows keep their capture times and their null channel values.
            Assert.Equal(new[] { from, from.AddMinutes(5) }, service.Data.Uploads.Select(r => r.CaptureTime));
            Assert.Equal(new float?[] { null, 1.25f }, service.Data.Uploads.Select(r => r.Channel2));

            // The completion audit records the row count. Its text then continues with the time
            // range, so it is compared only by prefix.
            Assert.True(model.InsertSensorDataAuditEntry(sensor, "admin", null, 2, from, from.AddMinutes(5)));
            Assert.StartsWith("Merged\nName=Cold room 1, SN=1001\nTotal=2 Rows From=", service.Data.Audit.Single().AuditText);
        }

        [Fact]
        public void ServerTimeAndCompliance()
        {
            var model = new SynergyTaskModel(admin, url);

            // The server time comes back as text in this fixed format, and it must be within a
            // minute of the test's UTC clock.
            var serverTime = DateTime.ParseExact(model.GetServerUTCTime(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange(serverTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.True(model.GetIsCompliant());
        }

        [Fact]
        public void ValidateUser_AcceptsAUserWithThePermission()
        {
            // ValidateUser checks the password and that the user holds the named permission.
            Assert.True(new SynergyTaskModel(admin, url).ValidateUser("admin", "secret", 1, "Calibrate"));
        }

        [Fact]
        public void CalibrationModelsXml_SaveAndLoadChannels()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Sensor><Channels/></Sensor>");
            // AppendXml adds one Channel element under Channels for each model; the empty-channel
            // call adds one holding only its id.
            new ThermisterCalibrationModel(1, 1001, 0) { HardwareSerial = "TH-0001", CalH = 40.5f, RawM = 2048, Loadres = 10, HighAlarm = 8 }.AppendXml(ref doc);
            new LinearCalibrationModel(1, 1001, 1) { Offset = 2.7f, Gain = 1.5f }.AppendXml(ref doc);
            CalibrationChannelModel.AppendEmptyChannelXml(ref doc, 2);

            var channels = doc.SelectNodes("//Channels/Channel");
            Assert.Equal(3, channels.Count);
            Assert.Equal("THERMISTOR", channels[0]["ChannelType"].InnerText);
            // HighAlarm 8 is written as "8", with no decimal part.
            Assert.Equal("8", channels[0]["HighAlarm"].InnerText);
            // The offset 2.7 is written as "2", and that is what reads back into the model.
            Assert.Equal("2", channels[1]["LINEAR_Offset"].InnerText);
            // An empty channel carries only its id attribute and no child elements.
            Assert.Equal("<Channel id=\"2\" />", channels[2].OuterXml);

            var thermistor = new ThermisterCalibrationModel(1, 1001, 0);
            // FromXml reads the element's children back into a fresh model of the same channel.
            thermistor.FromXml(channels[0]);
            Assert.Equal("TH-0001", thermistor.HardwareSerial);
            Assert.Equal(new[] { 40.5f, 10 }, new[] { thermistor.CalH, thermistor.Loadres });
            Assert.Equal(2048, thermistor.RawM);
            var linear = new LinearCalibrationModel(1, 1001, 1);
            linear.FromXml(channels[1]);
            Assert.Equal(new[] { 2f, 1.5f }, new[] { linear.Offset, linear.Gain });

            // Alarm limits are written the same way under a culture with a decimal comma.
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so a culture-dependent write would give
            // "-2,5" instead of "-2.5".
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                new ThermisterCalibrationModel(1, 1001, 3) { LowAlarm = -2.5f }.AppendXml(ref doc);
            }
            finally
            {
                // Restoring the culture in finally keeps the change from leaking into later code
                // on this thread, even if AppendXml throws.
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal("-2.5", doc.SelectSingleNode("//Channel[@id='3']/LowAlarm").InnerText);
        }

        [Fact]
        public void CheckServiceConnection_SwitchesEmsToLowerCaseAndReportsModified()
        {
            // The model starts with an upper-case EMS path segment.
            var model = new SynergyTaskModel(admin, url.Replace("/ems/", "/EMS/"));
            var captions = new List<string>();

            // The model switches EMS to lower case and reports Modified; no message box is shown.
            Assert.Equal(UrlResult.Modified, CloseBoxes(() => model.CheckServiceConnection(null), captions));
            // ServiceUrl keeps the lower-case form without the trailing slash.
            Assert.Equal(url.TrimEnd('/'), model.ServiceUrl);
            Assert.Empty(captions);
        }

        [Fact]
        public void CheckServiceConnection_FailuresShowTheErrorBoxAndReturnFailed()
        {
            var captions = new List<string>();

            var badPassword = new SynergyTaskModel(Credentials("admin", "wrong"), url);
            // Each of the four failing calls in this test adds one box caption to captions.
            Assert.Equal(UrlResult.Failed, CloseBoxes(() => badPassword.CheckServiceConnection(null), captions));

            // No service at either case: the first failure swaps the case, the second ends the retry.
            var noService = new SynergyTaskModel(admin, url.Replace("/ems/api/", "/EMS/none/"));
            Assert.Equal(UrlResult.Failed, CloseBoxes(() => noService.CheckServiceConnection(null), captions));
            // After the failed retry, ServiceUrl keeps the lower-case swap rather than going back
            // to the original.
            Assert.EndsWith("/ems/none", noService.ServiceUrl);

            // No service and no swap possible.
            var noSwap = new SynergyTaskModel(admin, url.Replace("/ems/api/", "/synergy/"));
            // The path has no EMS segment to swap, so the call fails without a retry.
            Assert.Equal(UrlResult.Failed, CloseBoxes(() => noSwap.CheckServiceConnection(null), captions));

            // The swapped URL refuses the credentials: the retry ends there.
            var refusedAfterSwap = new SynergyTaskModel(Credentials("admin", "wrong"), url.Replace("/ems/", "/EMS/"));
            Assert.Equal(UrlResult.Failed, CloseBoxes(() => refusedAfterSwap.CheckServiceConnection(null), captions));
            // The swap was made before the refusal, so ServiceUrl ends up in the lower-case form.
            Assert.Equal(url.TrimEnd('/'), refusedAfterSwap.ServiceUrl);

            // Four failing calls give four boxes, all with the same caption.
            Assert.Equal(Enumerable.Repeat("Synergy connection", 4), captions);
        }

        [Fact]
        public void ValidateUser_RefusesAWrongPasswordOrAMissingPermission()
        {
            var model = new SynergyTaskModel(admin, url);

            Assert.False(model.ValidateUser("admin", "wrong", 1, "Calibrate"));
            Assert.False(model.ValidateUser("viewer", "viewer", 1, "Calibrate"));
        }

        [Fact]
        public void GetCalibration_AfterUpdateCalibration_ReturnsTheNewValues()
        {
            var model = new SynergyTaskModel(admin, url);
            var rig = model.GetTaskSensorData(2);
            var sent = new DifferentialPressureCalibrationConfig { HardwareSerial = "DP-0009", Offset = -6, Gain = 0.5, RefTemp = 21, ZeroOffset0 = -3, ZeroOffset10 = 9 };

            // The rig's own name, IDs and channel type name are passed, so the update writes
            // sensor 2's channel 3 rows.
            model.UpdateDPCalibration(sent, "admin", null, rig.Name, rig.ID, rig.TxID, 2, rig.ChannelTypeName2);
            var read = model.GetDPCalibration(rig, 2, "admin", null, rig.ChannelType2);

            Assert.Equal("DP-0009", read.HardwareSerial);
            Assert.Equal(2, read.ChannelNumber);
            Assert.Equal(new[] { -6, 0.5, 21 }, new[] { read.Offset, read.Gain, read.RefTemp });
            // ZeroOffset0 and ZeroOffset10 become the first and last of the eleven offsets; the
            // ones left unset read back as 0.
            Assert.Equal(new short[] { -3, 0, 0, 0, 0, 0, 0, 0, 0, 0, 9 }, read.ZeroOffsets);
        }

        [Fact]
        public void GetIsCompliant_KeepsItsFirstAnswer()
        {
            // Setting the service's flag before the model is created decides the model's first
            // answer.
            service.Data.IsCompliant = false;
            var model = new SynergyTaskModel(admin, url);

            Assert.False(model.GetIsCompliant());
            service.Data.IsCompliant = true;
            // The same model keeps false after the service changes, while a new model asks again
            // and gets true.
            Assert.False(model.GetIsCompliant());
            Assert.True(new SynergyTaskModel(admin, url).GetIsCompliant());
        }

        [Fact]
        public void PostedCalls_WithBadCredentials_AreRefused()
        {
            var model = new SynergyTaskModel(Credentials("admin", "wrong"), url);

            // With refused credentials, GetCalData returns null and the update calls return false,
            // while SetCalibrationMode throws WebException instead.
            Assert.Null(model.GetCalData(new List<int> { 1 }));
            Assert.False(model.UpdateCalibrationDueDate(new List<int> { 1 }));
            Assert.False(model.InsertSensorData(new TaskSensorData { ID = 1 }, new SensorChannelData[0]));
            Assert.False(model.UpdateThermisterCalibration(new ThreePointCalibrationConfig(), "admin", null, "Cold room 1", 1, 1001, 0, "THERMISTOR"));
            Assert.Throws<WebException>(() => new MainDisplayModel(url).SetCalibrationMode(Credentials("admin", "wrong"), 1, true));
            // The upload list is still empty, so the refused insert stored no rows.
            Assert.Empty(service.Data.Uploads);
        }

        private static CredentialsRequest Credentials(string username, string password)
        {
            // The password is sent as the Base64 of its UTF-8 bytes; the username is sent as
            // given.
            return new CredentialsRequest { Username = username, Password = Convert.ToBase64String(Encoding.UTF8.GetBytes(password)) };
        }

        /// <summary>
        /// The stored calibration value of a sensor channel (one-based) by field name.
        /// </summary>
        private CalibrationValue Stored(int sensorId, int channelNumber, string field)
        {
            // Single throws if the field name matches no description or more than one, and
            // likewise if no single stored row matches.
            int id = service.Data.Descriptions.Single(d => d.CalibrationDescription == field).CalibrationDescriptionId;
            return service.Data.Calibrations.Single(c => c.SensorId == sensorId && c.ChannelNumber == channelNumber && c.CalibrationDescriptionId == id);
        }

        /// <summary>
        /// Runs the call with a Windows Forms timer on this thread that notes the caption of each
        /// open form (the message box) and closes it, so the box's modal loop ends.
        /// </summary>
        private static UrlResult CloseBoxes(Func<UrlResult> call, List<string> captions)
        {
            // This is the Windows Forms timer, whose Tick runs on this thread while a message loop
            // pumps, such as a message box's modal loop. Ticks therefore come while the call is
            // inside a box.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The open forms are copied to a list first, because closing a form changes
                    // Application.OpenForms during the loop.
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        captions.Add(form.Text);
                        // Closing the form ends the box's modal loop, so the call returns its
                        // result and the test goes on.
                        form.Close();
                    }
                };
                timer.Start();
                // Leaving the using block disposes the timer once the call returns, so it cannot
                // close forms after the test.
                return call();
            }
        }
    }
}
