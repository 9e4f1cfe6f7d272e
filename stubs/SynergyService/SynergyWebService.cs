// Stands in for the Synergy management web service: an HttpListener on 127.0.0.1 that answers
// every path the Synergy model calls from an in-memory store seeded from SynergyServiceData.json.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace SynergyService
{
    /// <summary>
    /// Serves the Synergy paths under one base prefix, e.g. http://127.0.0.1:8090/ems/. Posted
    /// requests are checked against the users' names and base64 passwords; unknown paths and
    /// unknown ids answer 404.
    /// </summary>
    public class SynergyWebService
    {
        /// <summary>
        /// Answer of a posted request whose credentials are not a known user; sent as 401.
        /// </summary>
        private static readonly object Denied = new object();

        private readonly HttpListener listener = new HttpListener();
        private readonly string basePath;
        private Thread thread;
        private volatile bool stopped;

        /// <summary>
        /// The store the service answers from and writes to.
        /// </summary>
        public ServiceData Data { get; private set; }

        private SynergyWebService(string prefix, ServiceData data)
        {
            listener.Prefixes.Add(prefix);
            basePath = new Uri(prefix).AbsolutePath;
            Data = data;
        }

        /// <summary>
        /// Starts the service on the prefix, seeded from the data file (by default
        /// SynergyServiceData.json in the application's directory).
        /// </summary>
        public static SynergyWebService Start(string prefix, string dataFile = null)
        {
            ServiceData data;
            using (var stream = File.OpenRead(dataFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SynergyServiceData.json")))
            {
                data = (ServiceData)new DataContractJsonSerializer(typeof(ServiceData)).ReadObject(stream);
            }
            data.Audit = new List<AuditRequest>();
            data.CalibrationAudit = new List<CalibrationAudit>();
            data.Uploads = new List<Reading>();

            var service = new SynergyWebService(prefix, data);
            service.listener.Start();
            service.thread = new Thread(service.Listen) { IsBackground = true };
            service.thread.Start();
            return service;
        }

        /// <summary>
        /// Stops listening and waits for the listening thread to end.
        /// </summary>
        public void Stop()
        {
            stopped = true;
            listener.Close();
            thread.Join();
        }

        /// <summary>
        /// Arguments: the base prefix (default http://127.0.0.1:8090/ems/) and optionally the data file.
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/ems/";
            Start(prefix, args.Length > 1 ? args[1] : null);
            Console.WriteLine("Synergy service stand-in listening on {0} (Ctrl+C stops it)", prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (stopped)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string path = request.Url.AbsolutePath;
            object answer = null;
            // The base path is compared case-sensitively, so /EMS/ is not served when the base is /ems/.
            if (path.StartsWith(basePath, StringComparison.Ordinal))
            {
                string[] parts = path.Substring(basePath.Length).Trim('/').Split('/');
                int id;
                int.TryParse(parts.Length > 1 ? parts[1] : null, out id);
                try
                {
                    if (request.HttpMethod == "GET")
                        answer = AnswerGet(parts[0], id, request.QueryString);
                    else if (request.HttpMethod == "POST")
                        answer = AnswerPost(parts[0], request.InputStream);
                }
                catch (SerializationException)
                {
                    response.StatusCode = 400;
                    response.Close();
                    return;
                }
            }

            if (answer == null)
                response.StatusCode = 404;
            else if (answer == Denied)
                response.StatusCode = 401;
            else
            {
                var json = new MemoryStream();
                new DataContractJsonSerializer(answer.GetType()).WriteObject(json, answer);
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = json.Length;
                response.OutputStream.Write(json.ToArray(), 0, (int)json.Length);
            }
            response.Close();
        }

        private object AnswerGet(string name, int id, NameValueCollection query)
        {
            int channelNumber;
            int.TryParse(query["channelId"], out channelNumber);
            var sensor = FindSensor(id);
            switch (name)
            {
                case "groups":
                    return Data.Groups;
                case "groupsensors":
                    return Data.Sensors.Where(s => s.GroupID == id).Select(s => View(s, true)).ToList();
                case "groupsensorsmin":
                    return Data.Sensors.Where(s => s.GroupID == id).Select(s => View(s, false)).ToList();
                case "sites":
                    return Data.Sites;
                case "grids":
                    return Data.Grids.Where(g => g.ParentID == id).ToList();
                case "gridsensors":
                    return Data.Sensors.Where(s => s.GridID == id).Select(s => View(s, true)).ToList();
                case "gridsensorsmin":
                    return Data.Sensors.Where(s => s.GridID != 0).Select(s => View(s, false)).ToList();
                case "readings":
                    return sensor == null ? null : new List<ReadingsView> { new ReadingsView { Id = sensor.ID, LatestReadings = sensor.LatestReadings, LatestRawReadings = sensor.LatestRawReadings, InCalibrationMode = sensor.InCalibrationMode } };
                case "getCalibration":
                    var description = Data.Descriptions.FirstOrDefault(d => d.CalibrationDescription == query["field"]);
                    var stored = description == null ? null : FindValue(id, channelNumber, description.CalibrationDescriptionId);
                    return stored == null ? null : new CalibrationFieldValue { Field = description.CalibrationDescription, Value = stored.Value, Alternate = stored.AlternativeValue };
                case "getCalibrationDescriptions":
                    return Data.Descriptions;
                case "getDefaultCalibrationDataTable":
                    return Data.Defaults.Select(Describe).ToList();
                case "alarmlevels":
                    var channel = FindChannel(sensor, channelNumber);
                    return channel == null ? null : channel.Alarms;
                case "sr2":
                    return sensor == null ? null : sensor.SR2;
                case "taskdata":
                    return sensor == null ? null : new TaskData
                    {
                        ID = sensor.ID,
                        Name = sensor.Name,
                        Serial = sensor.Serial,
                        TxID = sensor.TxID,
                        ChannelTypeName0 = sensor.Channels.Select(c => c.TypeName).ElementAtOrDefault(0),
                        ChannelTypeName1 = sensor.Channels.Select(c => c.TypeName).ElementAtOrDefault(1),
                        ChannelTypeName2 = sensor.Channels.Select(c => c.TypeName).ElementAtOrDefault(2),
                        ChannelTypeName3 = sensor.Channels.Select(c => c.TypeName).ElementAtOrDefault(3),
                        LogInterval = sensor.LogInterval,
                        IsDefaultInterval = sensor.IsDefaultInterval
                    };
                case "UtcTime":
                    return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case "IsCompliant":
                    return Data.IsCompliant;
                default:
                    return null;
            }
        }

        private object AnswerPost(string name, Stream body)
        {
            switch (name)
            {
                case "connection":
                    return IsUser(Read<Credentials>(body));
                case "Validate":
                    // Validate carries no password: it answers the user's name when the user holds
                    // the permission, and an empty text when not.
                    var validate = Read<ValidateRequest>(body);
                    var user = Data.Users.FirstOrDefault(u => u.Username == validate.Username);
                    return user != null && user.Permissions.Contains(validate.PermKey) && FindSensor(validate.SensorId) != null ? user.Username : "";
                case "calibrationmode":
                    return Post<CalibrationModeRequest>(body, r =>
                    {
                        var sensor = FindSensor(r.Id);
                        if (sensor == null)
                            return false;
                        sensor.InCalibrationMode = r.CalibrationMode;
                        return true;
                    });
                case "updateCalibrationDueDate":
                    return Post<SensorListRequest>(body, r =>
                    {
                        DateTime date;
                        if (!DateTime.TryParseExact(r.NewCalibrationDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                            return false;
                        foreach (var sensor in Data.Sensors.Where(s => r.Sensors.Contains(s.ID)))
                            sensor.CalibrationDueDate = r.NewCalibrationDate;
                        return true;
                    });
                case "getCalibrations":
                    return Post<SensorListRequest>(body, r => Data.Calibrations.Where(c => r.Sensors.Contains(c.SensorId)).Select(Describe).ToList());
                case "updateCalibrationData":
                    return Post<CalibrationDataRequest>(body, r =>
                    {
                        foreach (var value in r.ChannelData)
                            SetValue(value.SensorId, value.ChannelNumber, value.CalibrationDescriptionId, value.Value, value.AlternativeValue);
                        return true;
                    });
                case "updateCalibrationAudit":
                    return Post<CalibrationAuditRequest>(body, r =>
                    {
                        Data.CalibrationAudit.AddRange(r.AuditData);
                        return true;
                    });
                case "WriteEntry":
                case "sensor_modular_complete":
                    return Post<AuditRequest>(body, r => AddAudit(r));
                case "calibration":
                    return Post<CalibrationRequest>(body, r =>
                    {
                        if (FindChannel(FindSensor(r.SensorID), r.ChannelID) == null)
                            return false;
                        foreach (var field in r.Fields)
                        {
                            var description = Data.Descriptions.FirstOrDefault(d => d.CalibrationDescription == field.Field);
                            if (description == null)
                                return false;
                            SetValue(r.SensorID, r.ChannelID, description.CalibrationDescriptionId, field.Value, field.Alternate);
                        }
                        return AddAudit(r);
                    });
                case "hardwareserial":
                    return Post<HardwareSerialRequest>(body, r =>
                    {
                        var sensor = FindSensor(r.SensorID);
                        if (sensor == null)
                            return false;
                        sensor.Serial = r.NewSerial;
                        sensor.StatusText = r.SensorStatusText;
                        return AddAudit(r);
                    });
                case "sensor_modular":
                    return Post<UploadRequest>(body, r =>
                    {
                        if (FindSensor(r.SensorID) == null)
                            return false;
                        Data.Uploads.AddRange(r.ChannelData);
                        return true;
                    });
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads a posted request and acts on it only when its credentials are a known user.
        /// </summary>
        private object Post<T>(Stream body, Func<T, object> act) where T : Credentials
        {
            T request = Read<T>(body);
            return IsUser(request) ? act(request) : Denied;
        }

        private static T Read<T>(Stream body)
        {
            return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(body);
        }

        private bool IsUser(Credentials credentials)
        {
            return Data.Users.Any(u => u.Username == credentials.Username && u.Password == credentials.Password);
        }

        private bool AddAudit(AuditRequest entry)
        {
            if (FindSensor(entry.SensorID) == null)
                return false;
            Data.Audit.Add(entry);
            return true;
        }

        private Sensor FindSensor(int id)
        {
            return Data.Sensors.FirstOrDefault(s => s.ID == id);
        }

        /// <summary>
        /// Channel numbers are one-based, as the model sends them.
        /// </summary>
        private static Channel FindChannel(Sensor sensor, int channelNumber)
        {
            return sensor == null || channelNumber < 1 || channelNumber > sensor.Channels.Count ? null : sensor.Channels[channelNumber - 1];
        }

        private CalibrationValue FindValue(int sensorId, int channelNumber, int descriptionId)
        {
            return Data.Calibrations.FirstOrDefault(c => c.SensorId == sensorId && c.ChannelNumber == channelNumber && c.CalibrationDescriptionId == descriptionId);
        }

        private void SetValue(int sensorId, int channelNumber, int descriptionId, float? value, string alternative)
        {
            var stored = FindValue(sensorId, channelNumber, descriptionId);
            if (stored == null)
            {
                stored = new CalibrationValue { SensorId = sensorId, ChannelNumber = channelNumber, CalibrationDescriptionId = descriptionId };
                Data.Calibrations.Add(stored);
            }
            stored.Value = value;
            stored.AlternativeValue = alternative;
        }

        /// <summary>
        /// A stored value or default with its description, sensor name and channel type filled in.
        /// </summary>
        private CalibrationValue Describe(CalibrationValue value)
        {
            var sensor = FindSensor(value.SensorId);
            var channel = FindChannel(sensor, value.ChannelNumber);
            return new CalibrationValue
            {
                SensorId = value.SensorId,
                SensorName = sensor == null ? null : sensor.Name,
                SensorChannelType = channel == null ? value.SensorChannelType : channel.Type,
                CalibrationDescriptionId = value.CalibrationDescriptionId,
                CalibrationDescription = Data.Descriptions.Where(d => d.CalibrationDescriptionId == value.CalibrationDescriptionId).Select(d => d.CalibrationDescription).FirstOrDefault(),
                SensorProperties = channel == null ? null : channel.TypeName,
                ChannelNumber = value.ChannelNumber,
                Value = value.Value,
                AlternativeValue = value.AlternativeValue
            };
        }

        /// <summary>
        /// A sensor as the sensor lists answer it; the min lists leave out readings, due date and
        /// logging interval.
        /// </summary>
        private static SensorView View(Sensor sensor, bool full)
        {
            var view = new SensorView
            {
                ID = sensor.ID,
                InCalibrationMode = sensor.InCalibrationMode,
                PhysicalID = sensor.TxID,
                Name = sensor.Name,
                Status = sensor.Status,
                TypeID = sensor.TypeID,
                Type = sensor.Type,
                Serial = sensor.Serial,
                GridID = sensor.GridID
            };
            if (full)
            {
                view.LatestReadings = sensor.LatestReadings;
                view.LatestRawReadings = sensor.LatestRawReadings;
                view.CalibrationDueDate = sensor.CalibrationDueDate == null ? (DateTime?)null : DateTime.ParseExact(sensor.CalibrationDueDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                view.LoggingInterval = sensor.LogInterval;
            }
            return view;
        }
    }
}
