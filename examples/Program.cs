/*
 * Reads one MK8 board, copies its channel 0 calibration to a Synergy sensor, then uploads the
 * board's logged readings to that sensor. Run takes a fixed order: find the board's serial number,
 * read its settings and channel 0 calibration by that serial number, connect to the service, fetch
 * the sensor, push the calibration, read it back, then download the log, upload it and write an
 * audit entry. The board's data and the service sensor are only linked by being used together
 * here.
 */
using Selmetra.MK8;
using Synergy.Management.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Example
{
    /// <summary>
    /// Reads the connected MK8 board, sends channel 0's calibration to the Synergy service and
    /// uploads the logged readings. Arguments: service URL, user, password.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // Wait blocks Main until Run ends, so any exception comes out wrapped in an
            // AggregateException; fewer than three arguments throws before Run starts.
            Run(args[0], args[1], args[2]).Wait();
        }

        private static async Task Run(string serviceUrl, string user, string password)
        {
            SelmetraData device = new SelmetraData();

            MK8Result<string> found = await device.GetConnectedDeviceSN();
            Console.WriteLine("Board: {0} (found: {1})", found.Result, found.IsValid);
            // With no board found, Run stops here, before any service call.
            if (!found.IsValid)
            {
                return;
            }

            string serialNumber = found.Result;
            SyncData settings = (await device.GetSyncData(serialNumber)).Result;
            Console.WriteLine("Settings: transmit id {0}, transmit interval {1}, logging interval {2} s, logging {3}", settings.TransmitId, settings.TransmitInterval, settings.LoggingInterval, settings.LoggingEnabled);

            // The hardware type of the board's first channel setup picks which calibration is
            // read.
            Mk8ChannelTypes channelType = settings.DeviceParameters.ChannelSetups[0].ChannelHardwareType;
            ChannelCalibrationData calibration = (await device.GetCalibration(serialNumber, channelType, 0)).Result;
            Console.WriteLine("Channel 0: {0}, calibration type {1}, alarms {2}/{3}", channelType, calibration.ChannelType, calibration.LowAlarm, calibration.HighAlarm);

            // The password is sent as the Base64 of its UTF-8 bytes, so "abc" becomes "YWJj".
            CredentialsRequest credentials = new CredentialsRequest { Username = user, Password = Convert.ToBase64String(Encoding.UTF8.GetBytes(password)) };
            SynergyTaskModel synergy = new SynergyTaskModel(credentials, serviceUrl);
            Console.WriteLine("Service connection: {0}", synergy.CheckServiceConnection(null));

            // The sensor with ID 1 is always used, whichever board is attached.
            TaskSensorData sensor = synergy.GetTaskSensorData(1);
            Console.WriteLine("Sensor: {0}, serial {1}, TxID {2}, channel 0 {3}", sensor.Name, sensor.Serial, sensor.TxID, sensor.ChannelTypeName0);

            // The service sensor's channel 0 type, not the board's, picks the update; other types
            // skip the update.
            switch (sensor.ChannelType0)
            {
                case ChannelType.THERMISTOR:
                    // Each cast requires the board's calibration object to be of that config type.
                    synergy.UpdateThermisterCalibration((ThreePointCalibrationConfig)calibration, user, null, sensor.Name, sensor.ID, sensor.TxID, 0, sensor.ChannelTypeName0);
                    break;
                case ChannelType.HUMIDITY:
                    synergy.UpdateHumidityCalibration((ThreePointCalibrationConfig)calibration, user, null, sensor.Name, sensor.ID, sensor.TxID, 0, sensor.ChannelTypeName0);
                    break;
                case ChannelType.LINEAR:
                    synergy.UpdateDeafultCalibration((LinearCalibrationConfig)calibration, user, null, sensor.Name, sensor.ID, sensor.TxID, 0, sensor.ChannelTypeName0);
                    break;
            }

            ThreePointCalibrationConfig stored = synergy.GetThermisterCalibration(sensor, 0, user, null, sensor.ChannelType0);
            Console.WriteLine("Calibration on the service: CalH {0}, CalM {1}, CalL {2}", stored.CalH, stored.CalM, stored.CalL);

            List<DownloadedLoggerPoint> points = (await device.DownloadLoggedData(serialNumber)).Result;
            Console.WriteLine("Logged readings: {0}", points.Count);
            foreach (DownloadedLoggerPoint point in points)
            {
                Console.WriteLine("  {0:yyyy-MM-dd HH:mm:ss}  {1}  {2}  {3}", point.DateTime, point.Data1, point.Data2, point.Data3);
            }

            // Each logged point becomes one row tagged with the service sensor's ID and TxID, with
            // its three values as nullable floats.
            List<SensorChannelData> channelData = points.Select(s => new SensorChannelData(sensor.ID, sensor.TxID, s.DateTime, (float?)s.Data1, (float?)s.Data2, (float?)s.Data3, null)).ToList();
            Console.WriteLine("Uploaded: {0}", synergy.InsertSensorData(sensor, channelData));
            // With no points, both bounds are null and the entry records a count of 0.
            Console.WriteLine("Audit entry: {0}", synergy.InsertSensorDataAuditEntry(sensor, user, null, points.Count, points.FirstOrDefault()?.DateTime, points.LastOrDefault()?.DateTime));
        }
    }
}
