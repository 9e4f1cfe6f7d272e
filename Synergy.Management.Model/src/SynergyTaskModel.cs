using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using Selmetra.MK8;
using System.Resources;
using System.Windows.Forms;

namespace Synergy.Management.Model
{
    /// <summary>
    /// Client model for sensor calibration, audit and data tasks carried out on the server.
    /// </summary>
    public class SynergyTaskModel
    {
        /// <summary>
        /// POST-SP2 Requires the server to check if the data is valid
        /// </summary>
        PSP2
            eValidation = PSP2.Unknown;
        #region Properties

        /// <summary>
        /// Get or set the sensor service URL
        /// </summary>
        public string ServiceUrl { get; protected set; }

        /// <summary>
        /// Get or set the Rest server
        /// </summary>
        protected RestHTTP Rest { get; set; }

        /// <summary>
        /// Get or set the sensor login credentials
        /// </summary>
        CredentialsRequest Credentials
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set the resources class for localising the application.
        /// </summary>
        protected ResourceManager LocalisationResourceManager { get; set; }
        #endregion Properties

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="credentials">Login credentials</param>
        /// <param name="url">Service URL</param>
        public SynergyTaskModel(CredentialsRequest credentials, string url)
        {
            Credentials = credentials;
            LocalisationResourceManager = new ResourceManager("Synergy.Management.Model.WLDataSrvStrings", typeof(SynergyTaskModel).Assembly);
            ServiceUrl = url.TrimEnd('\\', '/');
            Rest = new RestHTTP();
        }

        /// <summary>
        /// Method used to check the task connection is ok.
        /// Will automatically swap a failed 'ems' service with 'EMS' service.
        /// 
        /// This is needed as the Synergy ... DLL uses EMS whereas GMS / PDS use ems, this must be consistant for the back ends.
        /// To prevent future issues this will auto change if the credentials fail.
        /// </summary>
        /// <param name="parent">RichUI form</param>
        /// <returns>Task url state following check</returns>
        public UrlResult CheckServiceConnection(Form parent)
        {
            string sMessage = "";
            int iRetry = 0;
            UrlResult
                uResult = UrlResult.OK;

            // Loops at most twice: a WebException on the first pass may swap the ems/EMS case in
            // the URL and set iRetry to 1, and a second WebException or a refusal resets iRetry
            // to 0 and ends the loop. If no swap is possible, iRetry stays 0 and the loop ends
            // after one pass.
            do
            {
                try
                {
                    // A successful check returns early and shows no message box. uResult is OK, or
                    // Modified when the URL was switched on the first pass and the retry then
                    // succeeded.
                    if (CheckCredentials(Credentials))
                        // Success
                        return uResult;
                    // Authentication error
                    uResult = UrlResult.Failed;
                    iRetry = 0;
                    sMessage = LocalisationResourceManager.GetString("AuthenticationError");
                }
                catch (WebException ex)
                {
                    // Only the first WebException may trigger the URL case swap. Without this
                    // guard a failing server would keep the URL flipping between /EMS/ and /ems/
                    // forever.
                    if (iRetry == 0)
                    {       // we are retrying - on second pass, if fail, do not retry to prevent infinite loop. 
                        if (EmsUrlSwitchCase())
                        {
                            // switched service url - retry once
                            uResult = UrlResult.Modified;
                            iRetry++;
                        }
                    }
                    else
                    {       // Retrying has failed - no point.
                        // Reporting Failed here replaces the Modified state set on the first pass,
                        // so the caller is never told the URL changed when the retry also failed.
                        uResult = UrlResult.Failed;
                        // Resetting iRetry to 0 is what ends the do-while after the second
                        // failure.
                        iRetry = 0;
                    }
                    sMessage = ex.Message;
                }
                catch (NotSupportedException ex)
                {
                    // Client authentication error due to authentication not being setup
                    sMessage = ex.Message;
                }
                catch (UriFormatException ex)
                {
                    // url error due to invalid format
                    sMessage = ex.Message;
                }
            } while (iRetry > 0);

            // Every path that does not succeed reaches this box, including the
            // NotSupportedException and UriFormatException cases, and returns Failed.
            MessageBox.Show(parent, String.Format(LocalisationResourceManager.GetString("CannotConnect"), sMessage), LocalisationResourceManager.GetString("CannotConnectTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            return UrlResult.Failed;
        }

        protected bool CheckCredentials(CredentialsRequest credentials)
        {
            string sURL = String.Format("{0}/connection", ServiceUrl);
            return Rest.PostJson<CredentialsRequest, bool>(sURL, credentials);
        }

        /// <summary>
        /// Temporary EMS / ems URL switcher
        /// </summary>
        /// <returns>true if the url change succeeded</returns>
        private bool EmsUrlSwitchCase()
        {
            bool bReturn = true;
            // The swap only matches "/EMS/" or "/ems/" with slashes on both sides. After the
            // trailing-slash trim in the constructor, a URL that ends in "/ems" has no closing
            // slash, so it is not swapped and false is returned.
            if (ServiceUrl.Contains(@"/EMS/"))
                ServiceUrl = ServiceUrl.Replace(@"/EMS/", @"/ems/");
            else
            {
                if (ServiceUrl.Contains(@"/ems/"))
                    ServiceUrl = ServiceUrl.Replace(@"/ems/", @"/EMS/");
                else
                    bReturn = false;
            }
            return (bReturn);
        }

        /// <summary>
        /// Method used to fix the 'old' calibration dates to set the calibration due date to a year.
        /// </summary>
        /// <param name="selectedSensors"></param>
        /// <returns></returns>
        public bool UpdateCalibrationDueDate(List<int> selectedSensors)
        {
            string sURL = String.Format("{0}/updateCalibrationDueDate", ServiceUrl);
            try
            {
                // The due date sent is one year from today's local date. For example, run on
                // 2024-02-29, AddYears gives 2025-02-28.
                return Rest.PostJson<SensorCalibrationDataList, bool>(sURL, new SensorCalibrationDataList(Credentials, selectedSensors, DateTime.Today.AddYears(1)));
            }
            catch (WebException e)
            {
                Trace.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Method to return a Themister calibration.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="channelId"></param>
        /// <param name="auditUser"></param>
        /// <param name="auditCoSign"></param>
        /// <returns></returns>
        public ThreePointCalibrationConfig GetThermisterCalibration(TaskSensorData sensor, int channelId, string auditUser, string auditCoSign, ChannelType channelType)
        {
            var config = new ThreePointCalibrationConfig();
            config.ChannelNumber = channelId;
            config.ChannelType = (CalibrationChannelTypes)channelType;

            // Each field is a separate GET request to the server, so reading one thermistor
            // channel makes nine round trips. A WebException from any of them leaves this method
            // before the audit entry is written.
            config.HardwareSerial = GetCalibrationStringField(sensor.ID, channelId, SynergyCalibrationField.HardwareSerialNumber);
            config.CalH = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.HighCalibration);
            config.CalM = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.MidCalibration);
            config.CalL = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.LowCalibration);
            config.RawH = (int)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.HighRaw);
            config.RawM = (int)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.MidRaw);
            config.RawL = (int)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.LowRaw);
            config.LoadResistance = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.LoadResK);

            // Write audit entry
            WriteCalibrationAuditEntry(auditUser, auditCoSign, channelId, sensor);   
            // The audit entry is written after all the fields are read, and its success or failure
            // is ignored. The config is returned either way.
            return config;
        }

        /// <summary>
        /// Method to return a Humidity calibration.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="channelId"></param>
        /// <param name="auditUser"></param>
        /// <param name="auditCoSign"></param>
        /// <returns></returns>
        public ThreePointCalibrationConfig GetHumidityCalibration(TaskSensorData sensor, int channelId, string auditUser, string auditCoSign, ChannelType channelType)
        {
            var config = new ThreePointCalibrationConfig();
            config.ChannelNumber = channelId;
            config.ChannelType = (CalibrationChannelTypes)channelType;
            config.HardwareSerial = GetCalibrationStringField(sensor.ID, channelId, SynergyCalibrationField.HardwareSerialNumber);
            config.CalH = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.HighCalibration);
            config.CalM = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.MidCalibration);
            config.CalL = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.LowCalibration);
            config.RawH = (int)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.HighRaw);
            config.RawM = (int)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.MidRaw);
            config.RawL = (int)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.LowRaw);
            // Write audit entry
            WriteCalibrationAuditEntry(auditUser, auditCoSign, channelId, sensor);
            return config;
        }

        /// <summary>
        /// Method to return a Platinium calibration.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="channelId"></param>
        /// <param name="auditUser"></param>
        /// <param name="auditCoSign"></param>
        /// <returns></returns>
        public PlatinumCalibrationConfig GetPlatinumCalibration(TaskSensorData sensor, int channelId, string auditUser, string auditCoSign, ChannelType channelType)
        {
            var config = new PlatinumCalibrationConfig();
            config.ChannelNumber = channelId;
            config.ChannelType = (CalibrationChannelTypes)channelType;
            config.HardwareSerial = GetCalibrationStringField(sensor.ID, channelId, SynergyCalibrationField.HardwareSerialNumber);
            config.CalH = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.HighCalibration);
            config.CalM = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.MidCalibration);
            config.CalL = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.LowCalibration);
            config.RawH = (int)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.HighRaw);
            config.RawM = (int)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.MidRaw);
            config.RawL = (int)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.LowRaw);
            config.ReferenceResistance = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.RefResK);
            config.CoffA = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.CoefA);
            config.CoffB = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.CoefB);
            config.CoffC = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.CoefC);
            // Write audit entry
            WriteCalibrationAuditEntry(auditUser, auditCoSign, channelId, sensor);
            return config;
        }

        /// <summary>
        /// Method to get generic linear calibration values.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="channelId"></param>
        /// <param name="auditUser"></param>
        /// <param name="auditCoSign"></param>
        /// <returns></returns>
        public LinearCalibrationConfig GetLinearCalibration(TaskSensorData sensor, int channelId, string auditUser, string auditCoSign, ChannelType channelType)
        {
            var config = new LinearCalibrationConfig();
            config.ChannelNumber = channelId;
            config.ChannelType = (CalibrationChannelTypes)channelType;
            config.HardwareSerial = GetCalibrationStringField(sensor.ID, channelId, SynergyCalibrationField.HardwareSerialNumber) ?? "";
            // The offset is rounded half away from zero before it is truncated to int. For example
            // 2.5 becomes 3 and -2.5 becomes -3, where a plain cast would give 2 and -2.
            config.Offset = (int)Math.Round(GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.Offset), 0, MidpointRounding.AwayFromZero);
            config.Gain = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.Gain);
            config.Title = GetCalibrationStringField(sensor.ID, channelId, SynergyCalibrationField.Title) ?? "";
            config.Units = GetCalibrationStringField(sensor.ID, channelId, SynergyCalibrationField.Units) ?? "";
            // Write audit entry
            WriteCalibrationAuditEntry(auditUser, auditCoSign, channelId, sensor);   
            return config;
        }

        /// <summary>
        /// Method to get digital calibration values.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="channelId"></param>
        /// <param name="auditUser"></param>
        /// <param name="auditCoSign"></param>
        /// <returns></returns>
        public DigitalCalibrationConfig GetDigitalCalibration(TaskSensorData sensor, int channelId, string auditUser, string auditCoSign, ChannelType channelType)
        {
            var config = new DigitalCalibrationConfig();
            config.ChannelNumber = channelId;
            config.ChannelType = (CalibrationChannelTypes)channelType;
            // No fields are fetched for a digital channel; only the channel identity and an empty
            // serial are set.
            config.HardwareSerial = "";

            // Write audit entry
            WriteCalibrationAuditEntry(auditUser, auditCoSign, channelId, sensor);
            return config;
        }

        /// <summary>
        /// Method to get the filler calibration model.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="channelId"></param>
        /// <param name="auditUser"></param>
        /// <param name="auditCoSign"></param>
        /// <returns></returns>
        public FillerCalibrationModel GetFillerCalibration(TaskSensorData sensor, int channelId, string auditUser, string auditCoSign, ChannelType channelType)
        {
            // Write audit entry
            WriteCalibrationAuditEntry(auditUser, auditCoSign, channelId, sensor);
            // Only the audit entry is written here; no calibration fields are fetched for a filler
            // channel.
            return new FillerCalibrationModel(sensor.ID, sensor.TxID, channelId);
        }

        /// <summary>
        /// Method to return a Thermocouple calibration.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="channelId"></param>
        /// <param name="auditUser"></param>
        /// <param name="auditCoSign"></param>
        /// <returns></returns>
        public PrecisionThermocoupleCalibrationConfig GetThermocoupleCalibration(TaskSensorData sensor, int channelId, string auditUser, string auditCoSign, ChannelType channelType)
        {
            var config = new PrecisionThermocoupleCalibrationConfig();
            config.ChannelNumber = channelId;
            config.ChannelType = (CalibrationChannelTypes)channelType;
            config.HardwareSerial = GetCalibrationStringField(sensor.ID, channelId, SynergyCalibrationField.HardwareSerialNumber);
            config.CountAt0 = (int)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.CountAtZero);
            config.CountAtHigh = (int)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.CountAtµV);
            config.uvCalibration = (int)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.µVCalibration);
            config.CalH = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.HighCalibration);
            config.CalM = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.MidCalibration);
            config.CalL = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.LowCalibration);
            config.MeasuredH = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.MeasuredHigh);
            config.MeasuredM = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.MeasuredMid);
            config.MeasuredL = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.MeasuredLow);
            // Write audit entry
            WriteCalibrationAuditEntry(auditUser, auditCoSign, channelId, sensor);
            return config;
        }

        /// <summary>
        /// Method to return a DP calibration.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="channelId"></param>
        /// <param name="auditUser"></param>
        /// <param name="auditCoSign"></param>
        /// <returns></returns>
        public DifferentialPressureCalibrationConfig GetDPCalibration(TaskSensorData sensor, int channelId, string auditUser, string auditCoSign, ChannelType channelType)
        {
            var config = new DifferentialPressureCalibrationConfig();
            config.ChannelNumber = channelId;
            config.ChannelType = (CalibrationChannelTypes)channelType;
            config.HardwareSerial = GetCalibrationStringField(sensor.ID, channelId, SynergyCalibrationField.HardwareSerialNumber);
            // The same rounding is used here as for the linear offset, so the DP offset is rounded
            // the same way.
            config.Offset = (int)Math.Round(GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.Offset), 0, MidpointRounding.AwayFromZero);
            config.Gain = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.Gain);
            config.RefTemp = GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.RefTemperature);
            config.ZeroOffset0 = (short)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.ZeroOffset_10C);
            config.ZeroOffset1 = (short)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.ZeroOffset_12C);
            config.ZeroOffset2 = (short)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.ZeroOffset_14C);
            config.ZeroOffset3 = (short)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.ZeroOffset_16C);
            config.ZeroOffset4 = (short)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.ZeroOffset_18C);
            config.ZeroOffset5 = (short)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.ZeroOffset_20C);
            config.ZeroOffset6 = (short)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.ZeroOffset_22C);
            config.ZeroOffset7 = (short)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.ZeroOffset_24C);
            config.ZeroOffset8 = (short)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.ZeroOffset_26C);
            config.ZeroOffset9 = (short)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.ZeroOffset_28C);
            config.ZeroOffset10 = (short)GetCalibrationField(sensor.ID, channelId, SynergyCalibrationField.ZeroOffset_30C);
            // The array is filled in the same order as the ZeroOffset_10C to ZeroOffset_30C
            // fields, in 2-degree steps. Index 0 is 10C and index 10 is 30C.
            config.ZeroOffsets = new[] { config.ZeroOffset0, config.ZeroOffset1, config.ZeroOffset2, config.ZeroOffset3, config.ZeroOffset4, config.ZeroOffset5, config.ZeroOffset6, config.ZeroOffset7, config.ZeroOffset8, config.ZeroOffset9, config.ZeroOffset10 };

            // Write audit entry
            WriteCalibrationAuditEntry(auditUser, auditCoSign, channelId, sensor);
            return config;
        }

        /// <summary>
        /// Method to get the cal field from the database
        /// </summary>
        /// <param name="sensorId"></param>
        /// <param name="channelId"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private string GetCalibrationStringField(int sensorId, int channelId, SynergyCalibrationField field)
        {
            var calField = GetCalField(sensorId, channelId, field);
            // A missing field gives null. Only the linear calibration getter turns that into an
            // empty string; the other getters keep the null in HardwareSerial.
            string data = null;
            if (calField != null)
            {
                data = calField.Alternate;
            }
            return data;
        }

        /// <summary>
        /// Method to get the cal field from the database
        /// </summary>
        /// <param name="sensorId"></param>
        /// <param name="channelId"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private float GetCalibrationField(int sensorId, int channelId, SynergyCalibrationField field)
        {
            var calField = GetCalField(sensorId, channelId, field);
            // NaN marks a field the server did not return. Callers that cast the result to int or
            // short get an unspecified value from NaN, so a missing raw or offset field does not
            // show up as an error there.
            float data = float.NaN;
            if (calField != null)
            {
                data = (float)calField.Value;
            }
            return data;
        }

        /// <summary>
        /// Method to get the cal field from the database
        /// </summary>
        /// <param name="sensorId"></param>
        /// <param name="channelId"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private CalibrationField GetCalField(int sensorId, int channelId, SynergyCalibrationField field)
        {
            // Callers pass zero-based channel numbers, but the server takes one-based ones, so
            // channelId 0 is sent as channelId=1. The field is sent by its enum member name.
            string sURL = String.Format("{0}/getCalibration/{1}?channelId={2}&field={3}", ServiceUrl, sensorId, channelId + 1, field.ToString());
            return Rest.GetJson<CalibrationField>(sURL);
        }

        /// <summary>
        /// Method to get a table of descriptions for each channels calibtration values
        /// </summary>
        /// <returns></returns>
        public IEnumerable<CalibrationDesriptionTable> GetCalibrationDescriptionTable()
        {
            string sURL = String.Format("{0}/getCalibrationDescriptions", ServiceUrl);
            try
            {
                return Rest.GetJson<IEnumerable<CalibrationDesriptionTable>>(sURL);
            }
            catch (WebException e)
            {
                Trace.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Method to get a default table for any new channels uploaded to the database.
        /// </summary>
        /// <returns></returns>
        public List<SensorChannelCalibrationData> GetDefaultCalibrationData()
        {
            string sURL = String.Format("{0}/getDefaultCalibrationDataTable", ServiceUrl);
            try
            {
                return Rest.GetJson<List<SensorChannelCalibrationData>>(sURL);
            }
            catch (WebException e)
            {
                Trace.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Method to get the cal values from the server
        /// </summary>
        public List<SensorChannelCalibrationData> GetCalData(List<int> selectedSensors)
        {
            string sURL = String.Format("{0}/getCalibrations", ServiceUrl);
            try
            {
                return Rest.PostJson<SensorCalibrationDataList, List<SensorChannelCalibrationData>>(sURL, new SensorCalibrationDataList(Credentials, selectedSensors));
            }
            catch (WebException e)
            {
                Trace.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Method to update an array of cal values on the server
        /// </summary>
        public bool UpdateCalibrationData(List<SensorChannelCalibrationData> sensorData)
        {
            string sURL = String.Format("{0}/updateCalibrationData", ServiceUrl);
            try
            {
                return Rest.PostJson<CalibrationDataList, bool>(sURL, new CalibrationDataList(Credentials, sensorData));
            }
            catch (WebException e)
            {
                Trace.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Method to update audit entries on the server
        /// </summary>
        public bool UpdateCalibrationAudit(List<CalibrationChangeAudit> auditData)
        {
            string sURL = String.Format("{0}/updateCalibrationAudit", ServiceUrl);
            try
            {
                return Rest.PostJson<AuditDataList, bool>(sURL, new AuditDataList(Credentials, auditData));
            }
            catch (WebException e)
            {
                Trace.WriteLine(e.Message);
                return false;
            }
        }

        private void GetAlarmLevels(int sensorId, int channelId, CalibrationChannelModel model)
        {
            // The channel number is converted to one-based here as well, the same as for the
            // calibration queries.
            string sURL = String.Format("{0}/alarmlevels/{1}?channelId={2}", ServiceUrl, sensorId, channelId + 1);
            var alarmLevels = Rest.GetJson<ChannelAlarmLevels>(sURL);
            if (alarmLevels != null)
            {
                // A disabled alarm is stored as null rather than its level, so the model can tell
                // "no alarm" apart from a level of 0.
                model.HighAlarm = !alarmLevels.HighEnabled ? (float?)null : alarmLevels.High;
                model.LowAlarm = !alarmLevels.LowEnabled ? (float?)null : alarmLevels.Low;
            }
        }

        /// <summary>
        /// Method to get alarm levels with deserialisation.
        /// </summary>
        /// <param name="sensorId"></param>
        /// <param name="channelId"></param>
        /// <returns></returns>
        public ChannelAlarmLevels GetAlarmLevels(int sensorId, int channelId)
        {
            string sURL = String.Format("{0}/alarmlevels/{1}?channelId={2}", ServiceUrl, sensorId, channelId + 1);
            return Rest.GetJson<ChannelAlarmLevels>(sURL);
        }

        /// <summary>
        /// Method to write a user entry
        /// </summary>
        /// <param name="auditUser"></param>
        /// <param name="auditCoSignUser"></param>
        /// <param name="channelId"></param>
        /// <param name="sensor"></param>
        private bool WriteCalibrationAuditEntry(string auditUser, string auditCoSignUser, int channelId, TaskSensorData sensor)
        {
            // Text is
            // Calibrating
            // Name=%s, SN=%s, Channel=%d %s

            string sChannelType;
            // Only channels 0 to 3 have type names on TaskSensorData. Any other channel is
            // recorded as "Unknown" in the audit text.
            switch (channelId)
            {
                case 0:
                    sChannelType = sensor.ChannelTypeName0;
                    break;

                case 1:
                    sChannelType = sensor.ChannelTypeName1;
                    break;

                case 2:
                    sChannelType = sensor.ChannelTypeName2;
                    break;

                case 3:
                    sChannelType = sensor.ChannelTypeName3;
                    break;
                default:
                    sChannelType = "Unknown";
                    break;
            }

            // An empty or null user is recorded as the localised automated-activity text. This
            // method checks IsNullOrEmpty, but InsertSensorDataAuditEntry only checks for null.
            if (String.IsNullOrEmpty(auditUser))
                auditUser = LocalisationResourceManager.GetString("AutomatedActivity");

            // Create the drop in resources
            string sAudit = String.Format(LocalisationResourceManager.GetString("Calibrating", System.Globalization.CultureInfo.InvariantCulture),
                                          sensor.Name, sensor.TxID, (channelId + 1), sChannelType);
            string sAuditLocalised = String.Format(LocalisationResourceManager.GetString("Calibrating"),
                                                    sensor.Name, sensor.TxID, (channelId + 1), sChannelType);

            if (!String.IsNullOrEmpty(auditCoSignUser))
            {
                // The co-sign suffix is added to both texts so they stay matched. It is added only
                // when a co-signer is given.
                sAudit += String.Format(LocalisationResourceManager.GetString("CoSign", System.Globalization.CultureInfo.InvariantCulture), auditCoSignUser);
                sAuditLocalised += String.Format(LocalisationResourceManager.GetString("CoSign"), auditCoSignUser);
            }
            return WriteAuditEntry(sensor.ID, auditUser, sAudit, sAuditLocalised);
        }

        /// <summary>
        /// Update audit table
        /// </summary>
        /// <param name="sensorId"></param>
        /// <param name="auditUser"></param>
        /// <param name="auditText"></param>
        /// <param name="auditTextLocalised"></param>
        private bool WriteAuditEntry(int sensorId, string auditUser, string auditText, string auditTextLocalised)
        {
            try
            {
                var mAuditEntry = new AuditEntry()
                {
                    Credentials = Credentials,
                    SensorID = sensorId,
                    AuditEntryType = 1,             // always one as per MK8
                    AuditUser = auditUser,
                    AuditText = auditText,
                    AuditTextLocalised = auditTextLocalised
                };

                string sURL = String.Format("{0}/WriteEntry", ServiceUrl);
                return Rest.PostJson<AuditEntry, bool>(sURL, mAuditEntry);
            }
            catch (WebException)
            {
                // A network failure returns false with no trace output, unlike the list-based
                // update methods.
                return false;
            }
        }

        /// <summary>
        /// Method to update the Thermistor calibration
        /// </summary>
        /// <param name="config"></param>
        /// <param name="user"></param>
        /// <param name="coUser"></param>
        /// <param name="sensorName"></param>
        /// <param name="sensorId"></param>
        /// <param name="txId"></param>
        /// <param name="channelId"></param>
        /// <param name="channelTypeName"></param>
        public bool UpdateThermisterCalibration(ThreePointCalibrationConfig config, string user, string coUser, string sensorName, int sensorId, int txId, int channelId, string channelTypeName)
        {
            var list = new List<CalibrationField>();
            // The hardware serial is sent in the string slot with no numeric value. All other
            // fields are sent as floats.
            list.Add(new CalibrationField(SynergyCalibrationField.HardwareSerialNumber, null, config.HardwareSerial));
            list.Add(new CalibrationField(SynergyCalibrationField.HighCalibration, (float)config.CalH));
            list.Add(new CalibrationField(SynergyCalibrationField.MidCalibration, (float)config.CalM));
            list.Add(new CalibrationField(SynergyCalibrationField.LowCalibration, (float)config.CalL));
            list.Add(new CalibrationField(SynergyCalibrationField.HighRaw, (float)config.RawH));
            list.Add(new CalibrationField(SynergyCalibrationField.MidRaw, (float)config.RawM));
            list.Add(new CalibrationField(SynergyCalibrationField.LowRaw, (float)config.RawL));
            list.Add(new CalibrationField(SynergyCalibrationField.LoadResK, (float)config.LoadResistance));

            return UpdateCalibration(sensorId, txId, sensorName, channelId, channelTypeName, user, coUser, list);
        }

        /// <summary>
        /// Method to update the Humidity calibration
        /// </summary>
        /// <param name="config"></param>
        /// <param name="user"></param>
        /// <param name="coUser"></param>
        /// <param name="sensorName"></param>
        /// <param name="sensorId"></param>
        /// <param name="txId"></param>
        /// <param name="channelId"></param>
        /// <param name="channelTypeName"></param>
        public bool UpdateHumidityCalibration(ThreePointCalibrationConfig config, string user, string coUser, string sensorName, int sensorId, int txId, int channelId, string channelTypeName)
        {
            var list = new List<CalibrationField>();
            list.Add(new CalibrationField(SynergyCalibrationField.HardwareSerialNumber, null, config.HardwareSerial));
            list.Add(new CalibrationField(SynergyCalibrationField.HighCalibration, (float)config.CalH));
            list.Add(new CalibrationField(SynergyCalibrationField.MidCalibration, (float)config.CalM));
            list.Add(new CalibrationField(SynergyCalibrationField.LowCalibration, (float)config.CalL));
            list.Add(new CalibrationField(SynergyCalibrationField.HighRaw, (float)config.RawH));
            list.Add(new CalibrationField(SynergyCalibrationField.MidRaw, (float)config.RawM));
            list.Add(new CalibrationField(SynergyCalibrationField.LowRaw, (float)config.RawL));

            return UpdateCalibration(sensorId, txId, sensorName, channelId, channelTypeName, user, coUser, list);
        }

        /// <summary>
        /// Method to update the Platinum RTD calibration
        /// </summary>
        /// <param name="config"></param>
        /// <param name="user"></param>
        /// <param name="coUser"></param>
        /// <param name="sensorName"></param>
        /// <param name="sensorId"></param>
        /// <param name="txId"></param>
        /// <param name="channelId"></param>
        /// <param name="channelTypeName"></param>
        public bool UpdatePlatinumCalibration(PlatinumCalibrationConfig config, string user, string coUser, string sensorName, int sensorId, int txId, int channelId, string channelTypeName)
        {
            var list = new List<CalibrationField>();
            list.Add(new CalibrationField(SynergyCalibrationField.HardwareSerialNumber, null, config.HardwareSerial));
            list.Add(new CalibrationField(SynergyCalibrationField.HighCalibration, (float)config.CalH));
            list.Add(new CalibrationField(SynergyCalibrationField.MidCalibration, (float)config.CalM));
            list.Add(new CalibrationField(SynergyCalibrationField.LowCalibration, (float)config.CalL));
            list.Add(new CalibrationField(SynergyCalibrationField.HighRaw, (float)config.RawH));
            list.Add(new CalibrationField(SynergyCalibrationField.MidRaw, (float)config.RawM));
            list.Add(new CalibrationField(SynergyCalibrationField.LowRaw, (float)config.RawL));
            list.Add(new CalibrationField(SynergyCalibrationField.RefResK, (float)config.ReferenceResistance));
            list.Add(new CalibrationField(SynergyCalibrationField.CoefA, (float)config.CoffA));
            list.Add(new CalibrationField(SynergyCalibrationField.CoefB, (float)config.CoffB));
            list.Add(new CalibrationField(SynergyCalibrationField.CoefC, (float)config.CoffC));

            return UpdateCalibration(sensorId, txId, sensorName, channelId, channelTypeName, user, coUser, list);
        }

        /// <summary>
        /// Method to update the default calibration
        /// </summary>
        /// <param name="config"></param>
        /// <param name="user"></param>
        /// <param name="coUser"></param>
        /// <param name="sensorName"></param>
        /// <param name="sensorId"></param>
        /// <param name="txId"></param>
        /// <param name="channelId"></param>
        /// <param name="channelTypeName"></param>
        public bool UpdateDeafultCalibration(LinearCalibrationConfig config, string user, string coUser, string sensorName, int sensorId, int txId, int channelId, string channelTypeName)
        {
            var list = new List<CalibrationField>();
            list.Add(new CalibrationField(SynergyCalibrationField.HardwareSerialNumber, null, config.HardwareSerial));
            list.Add(new CalibrationField(SynergyCalibrationField.Offset, (float)config.Offset));
            list.Add(new CalibrationField(SynergyCalibrationField.Gain, (float)config.Gain));

            return UpdateCalibration(sensorId, txId, sensorName, channelId, channelTypeName, user, coUser, list);
        }

        /// <summary>
        /// Method to update the lux calibration
        /// </summary>
        /// <param name="config"></param>
        /// <param name="user"></param>
        /// <param name="coUser"></param>
        /// <param name="sensorName"></param>
        /// <param name="sensorId"></param>
        /// <param name="txId"></param>
        /// <param name="channelId"></param>
        /// <param name="channelTypeName"></param>
        public bool UpdateDeafultCalibration(LuxCalibrationConfig config, string user, string coUser, string sensorName, int sensorId, int txId, int channelId, string channelTypeName)
        {
            var list = new List<CalibrationField>();
            list.Add(new CalibrationField(SynergyCalibrationField.HardwareSerialNumber, null, config.HardwareSerial));
            list.Add(new CalibrationField(SynergyCalibrationField.Offset, (float)config.Offset));
            list.Add(new CalibrationField(SynergyCalibrationField.Gain, (float)config.Gain));

            return UpdateCalibration(sensorId, txId, sensorName, channelId, channelTypeName, user, coUser, list);
        }

        /// <summary>
        /// Method to update the uV default calibration
        /// </summary>
        /// <param name="sensorName"></param>
        /// <param name="sensorId"></param>
        /// <param name="txId"></param>
        /// <param name="channelId"></param>
        /// <param name="config"></param>
        /// <param name="user"></param>
        /// <param name="coUser"></param>
        /// <param name="channelTypeName"></param>
        public bool UpdateDeafultCalibration(UvCalibrationConfig config, string user, string coUser, string sensorName, int sensorId, int txId, int channelId, string channelTypeName)
        {
            var list = new List<CalibrationField>();
            list.Add(new CalibrationField(SynergyCalibrationField.HardwareSerialNumber, null, config.HardwareSerial));
            list.Add(new CalibrationField(SynergyCalibrationField.Offset, (float)config.Offset));
            list.Add(new CalibrationField(SynergyCalibrationField.Gain, (float)config.Gain));

            return UpdateCalibration(sensorId, txId, sensorName, channelId, channelTypeName, user, coUser, list);
        }

        /// <summary>
        /// Method to update the thermocouple calibration
        /// </summary>
        /// <param name="config"></param>
        /// <param name="user"></param>
        /// <param name="coUser"></param>
        /// <param name="sensorName"></param>
        /// <param name="sensorId"></param>
        /// <param name="txId"></param>
        /// <param name="channelId"></param>
        /// <param name="channelTypeName"></param>
        public bool UpdateThermocoupleCalibration(PrecisionThermocoupleCalibrationConfig config, string user, string coUser, string sensorName, int sensorId, int txId, int channelId, string channelTypeName)
        {
            var list = new List<CalibrationField>();
            list.Add(new CalibrationField(SynergyCalibrationField.HardwareSerialNumber, null, config.HardwareSerial));
            list.Add(new CalibrationField(SynergyCalibrationField.CountAtZero, (float)config.CountAt0));
            list.Add(new CalibrationField(SynergyCalibrationField.CountAtµV, (float)config.CountAtHigh));
            list.Add(new CalibrationField(SynergyCalibrationField.µVCalibration, (float)config.uvCalibration));
            list.Add(new CalibrationField(SynergyCalibrationField.HighCalibration, (float)config.CalH));
            list.Add(new CalibrationField(SynergyCalibrationField.MidCalibration, (float)config.CalM));
            list.Add(new CalibrationField(SynergyCalibrationField.LowCalibration, (float)config.CalL));
            list.Add(new CalibrationField(SynergyCalibrationField.MeasuredHigh, (float)config.MeasuredH));
            list.Add(new CalibrationField(SynergyCalibrationField.MeasuredMid, (float)config.MeasuredM));
            list.Add(new CalibrationField(SynergyCalibrationField.MeasuredLow, (float)config.MeasuredL));

            return UpdateCalibration(sensorId, txId, sensorName, channelId, channelTypeName, user, coUser, list);
        }

        /// <summary>
        /// Method to update the DP calibration.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="user"></param>
        /// <param name="coUser"></param>
        /// <param name="sensorName"></param>
        /// <param name="sensorId"></param>
        /// <param name="txId"></param>
        /// <param name="channelId"></param>
        /// <param name="channelTypeName"></param>
        public bool UpdateDPCalibration(DifferentialPressureCalibrationConfig config, string user, string coUser, string sensorName, int sensorId, int txId, int channelId, string channelTypeName)
        {
            var list = new List<CalibrationField>();
            list.Add(new CalibrationField(SynergyCalibrationField.HardwareSerialNumber, null, config.HardwareSerial));
            list.Add(new CalibrationField(SynergyCalibrationField.Offset, (float)config.Offset));
            list.Add(new CalibrationField(SynergyCalibrationField.Gain, (float)config.Gain));
            list.Add(new CalibrationField(SynergyCalibrationField.RefTemperature, (float)config.RefTemp));
            list.Add(new CalibrationField(SynergyCalibrationField.ZeroOffset_10C, (float)config.ZeroOffset0));
            list.Add(new CalibrationField(SynergyCalibrationField.ZeroOffset_12C, (float)config.ZeroOffset1));
            list.Add(new CalibrationField(SynergyCalibrationField.ZeroOffset_14C, (float)config.ZeroOffset2));
            list.Add(new CalibrationField(SynergyCalibrationField.ZeroOffset_16C, (float)config.ZeroOffset3));
            list.Add(new CalibrationField(SynergyCalibrationField.ZeroOffset_18C, (float)config.ZeroOffset4));
            list.Add(new CalibrationField(SynergyCalibrationField.ZeroOffset_20C, (float)config.ZeroOffset5));
            list.Add(new CalibrationField(SynergyCalibrationField.ZeroOffset_22C, (float)config.ZeroOffset6));
            list.Add(new CalibrationField(SynergyCalibrationField.ZeroOffset_24C, (float)config.ZeroOffset7));
            list.Add(new CalibrationField(SynergyCalibrationField.ZeroOffset_26C, (float)config.ZeroOffset8));
            list.Add(new CalibrationField(SynergyCalibrationField.ZeroOffset_28C, (float)config.ZeroOffset9));
            list.Add(new CalibrationField(SynergyCalibrationField.ZeroOffset_30C, (float)config.ZeroOffset10));

            return UpdateCalibration(sensorId, txId, sensorName, channelId, channelTypeName, user, coUser, list);
        }

        /// <summary>
        /// Method to update the calibration on the server
        /// </summary>
        /// <param name="sensorId"></param>
        /// <param name="txId"></param>
        /// <param name="sensorName"></param>
        /// <param name="channelId"></param>
        /// <param name="channelTypeName"></param>
        /// <param name="auditUser"></param>
        /// <param name="auditCoSignUser"></param>
        /// <param name="args"></param>
        private bool UpdateCalibration(int sensorId, int txId, String sensorName, int channelId, string channelTypeName, string auditUser, string auditCoSignUser, IEnumerable<CalibrationField> args)
        {
            try
            {
                // The audit text and the calibration change go in one request, so the server
                // receives both together.
                if (String.IsNullOrEmpty(auditUser))
                    auditUser = LocalisationResourceManager.GetString("AutomatedActivity");

                // Text is
                //Synchronised
                //Name=%s, SN=%s, Channel=%d %s

                string sAudit = String.Format(LocalisationResourceManager.GetString("Synchronised", System.Globalization.CultureInfo.InvariantCulture),
                                              sensorName, txId, channelId + 1, channelTypeName);
                string sAuditLocalised = String.Format(LocalisationResourceManager.GetString("Synchronised"),
                                                        sensorName, txId, channelId + 1, channelTypeName);

                if (!String.IsNullOrEmpty(auditCoSignUser))
                {
                    sAudit += String.Format(LocalisationResourceManager.GetString("CoSign", System.Globalization.CultureInfo.InvariantCulture), auditCoSignUser);
                    sAuditLocalised += String.Format(LocalisationResourceManager.GetString("CoSign"), auditCoSignUser);
                }

                string sURL = String.Format("{0}/calibration", ServiceUrl);
                var mCalRequest = new CalibrationUpdate()
                {
                    Credentials = Credentials,
                    SensorID = sensorId,
                    ChannelID = channelId + 1,
                    AuditUser = auditUser,
                    AuditText = sAudit,
                    AuditTextLocalised = sAuditLocalised,
                    AuditEntryType = 1,             // always one as per MK8
                    Fields = args
                };

                return Rest.PostJson<CalibrationUpdate, bool>(sURL, mCalRequest);

            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Method to update a hardware serial number
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="newSerial"></param>
        /// <param name="auditUser"></param>
        /// <param name="auditCoSignUser"></param>
        /// <returns></returns>
        public bool UpdateHardwareSerialNumber(TaskSensorData sensor, string newSerial, string auditUser, string auditCoSignUser)
        {
            if (String.IsNullOrEmpty(auditUser))
                auditUser = LocalisationResourceManager.GetString("AutomatedActivity");

            string sURL = String.Format("{0}/hardwareserial", ServiceUrl);
            var hsrequest = new HardwareSerialRequest()
            {
                SensorID = sensor.ID,
                Credentials = Credentials,
                NewSerial = newSerial,
                OldSerial = sensor.Serial,
                SensorStatusText = String.Format(LocalisationResourceManager.GetString("ReplacedSN"), sensor.Serial),
                AuditEntryType = 1,         // always one as per MK8
                AuditUser = auditUser,
                AuditText = String.Format(LocalisationResourceManager.GetString("ReplacedSNwithSN",System.Globalization.CultureInfo.InvariantCulture), sensor.Serial, newSerial, sensor.Name),
                AuditTextLocalised = String.Format(LocalisationResourceManager.GetString("ReplacedSNwithSN"), sensor.Serial, newSerial, sensor.Name)
            };

            if (!String.IsNullOrEmpty(auditCoSignUser))
            {
                hsrequest.AuditText += String.Format(LocalisationResourceManager.GetString("CoSign",System.Globalization.CultureInfo.InvariantCulture), auditCoSignUser);
                hsrequest.AuditTextLocalised += String.Format(LocalisationResourceManager.GetString("CoSign"), auditCoSignUser);
            }

            try
            {
                return Rest.PostJson<HardwareSerialRequest, bool>(sURL, hsrequest);
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Method to get SR2 addresses.
        /// </summary>
        /// <param name="sensorId"></param>
        /// <returns></returns>
        public string[] GetSR2Addresses(int sensorId)
        {
            try
            {
                string sURL = String.Format("{0}/sr2/{1}", ServiceUrl, sensorId);
                var sr2Addresses = Rest.GetJson<IEnumerable<SR2Address>>(sURL);
                var listOfSR2 = new List<string>();
                if (sr2Addresses != null)
                {
                    foreach (var sr2Address in sr2Addresses)
                    {
                        // Each address is converted with its own ToString. A null response gives
                        // an empty array, but a WebException gives null, so callers must handle
                        // both.
                        listOfSR2.Add(sr2Address.ToString());
                    }
                }
                return listOfSR2.ToArray();
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>
        /// Method to get data from the server
        /// </summary>
        /// <param name="sensorId"></param>
        /// <returns></returns>
        public TaskSensorData GetTaskSensorData(int sensorId)
        {
            try
            {
                string sURL = String.Format("{0}/taskdata/{1}", ServiceUrl, sensorId);
                return Rest.GetJson<TaskSensorData>(sURL);
            }
            catch (WebException)
            {                
                return null;
            }
        }

        /// <summary>
        /// Method to insert data to the server.
        /// Will log if failure
        /// </summary>
        public bool InsertSensorData(TaskSensorData sensor, IEnumerable<SensorChannelData> sensorChannelData)
        {
            string sURL = String.Format("{0}/sensor_modular/", ServiceUrl);

            // The same handler is used for both failure kinds so the message is traced and false
            // is returned. Other exception types still propagate.
            Func<Exception, bool> returnErrorFalse = delegate (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                return false;
            };

            try
            {                
                return Rest.PostJson<ChannelDataList, bool>(sURL, new ChannelDataList(Credentials, sensor.ID, sensorChannelData));
            }
            catch (System.Runtime.Serialization.SerializationException ex)
            {                
                return returnErrorFalse(ex);
            }
            catch (WebException ex)
            {
                return returnErrorFalse(ex);
            }
        }
        
        /// <summary>
        /// Method to inset a dataset complete audit message to audit_entry
        /// </summary>
        public bool InsertSensorDataAuditEntry(TaskSensorData sensor, string auditUser, string auditCoSignUser, int total, DateTime? from, DateTime? to)
        {
            // Do audit entry
            if (String.IsNullOrEmpty(auditUser))
                auditUser = LocalisationResourceManager.GetString("AutomatedActivity");

            // Text = "Merged\n" + "Name=%s, SN=%s\n" + "Total=%d Rows From=%s To=%s";
            string sAudit = String.Format(LocalisationResourceManager.GetString("Merged",System.Globalization.CultureInfo.InvariantCulture), 
                sensor.Name, sensor.TxID, total, from, to);
            string sAuditLocalised = String.Format(LocalisationResourceManager.GetString("Merged"), 
                sensor.Name, sensor.TxID, total, from, to);

            if (auditCoSignUser != null && auditCoSignUser.Length > 0)
            {
                sAudit += String.Format(LocalisationResourceManager.GetString("CoSign",System.Globalization.CultureInfo.InvariantCulture), auditCoSignUser);
                sAuditLocalised += String.Format(LocalisationResourceManager.GetString("CoSign"), auditCoSignUser);
            }
            
            string sURL = String.Format("{0}/sensor_modular_complete/", ServiceUrl);
            try
            {
                return Rest.PostJson<AuditEntry, bool>(sURL,
                                 new AuditEntry()
                                     {
                                         AuditEntryType = 1,             // always one as per MK8
                                         AuditText = sAudit,
                                         AuditTextLocalised = sAuditLocalised,
                                         AuditUser = auditUser,
                                         Credentials = Credentials,
                                         SensorID = sensor.ID
                                     });
            }
            catch (WebException e)
            {
                Trace.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Method to get the current UTC time from the server
        /// </summary>
        /// <returns></returns>
        public string GetServerUTCTime()
        {
            try
            {
                string sURL = String.Format("{0}/UtcTime", ServiceUrl);
                return Rest.GetJson<string>(sURL);
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>
        /// Method to determine the service compliance - PSP2 and above have a IsCompliant bool
        /// </summary>
        /// <returns>State of the service support</returns>
        public bool GetIsCompliant()
        {
            // Only a definite answer from the server is cached. A WebException leaves the state
            // Unknown, so the next call asks the server again.
            if (eValidation == PSP2.Unknown)
            {
                try
                {
                    string sURL = String.Format("{0}/IsCompliant", ServiceUrl);
                    // A true reply caches Validated and a false reply caches NotValidated, so the
                    // server is not asked again for the lifetime of this instance.
                    eValidation = Rest.GetJson<bool>(sURL) ? PSP2.Validated : PSP2.NotValidated;
                }
                catch (WebException)
                {
                    // silent fail, nothing to do
                    eValidation = PSP2.Unknown;
                }
            }
            return eValidation == PSP2.Validated;
        }

        public bool ValidateUser(string sUsername, string sPassword, int sensorId, string sPermissionKey)
        {
            bool lResult = false;
            try
            {
                var mCv = new ValidateUserRequest();
                mCv.Username = sUsername;
                mCv.SensorId = sensorId;
                mCv.PermKey = sPermissionKey;

                string sURL = String.Format("{0}/Validate", ServiceUrl);
                // A blank or null reply from Validate counts as a refusal, and the credentials are
                // then not checked.
                if (!String.IsNullOrWhiteSpace(Rest.PostJson<ValidateUserRequest,string>(sURL, mCv)))
                    lResult = CheckCredentials(new CredentialsRequest() { Username = sUsername, Password = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sPassword)) });
            }
            catch (WebException e)
            {
                // Only WebException is caught. A null password makes GetBytes throw
                // ArgumentNullException, which is not caught here.
                Trace.WriteLine(e.Message);
            }
            return lResult;
        }

        /// <summary>
        /// Builds a calibration change audit entry for each new property line
        /// </summary>
        /// <returns>The audit entries</returns>
        public List<CalibrationChangeAudit> GenerateAuditInformation(String activityMessage, List<string> newProperties)
        {
            List<CalibrationChangeAudit> auditTrail = new List<CalibrationChangeAudit>();
            // One audit entry is made per property line. An empty list gives an empty trail, and
            // all entries share the caller's message and the logged-in user.
            foreach (string line in newProperties)
            {
                auditTrail.Add(new CalibrationChangeAudit
                {
                    ActivityName = activityMessage,
                    DateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    AuditUser = Credentials.Username,
                    ActivityType = 1,
                    AdditionalInfo = line + "|",
                    AdditionalInfoOrig = "|"
                });
            }
            return auditTrail;
        }

        /// <summary>
        /// The enum records whether the server was found compliant. Unknown means the server has
        /// not answered yet and the check can be tried again.
        /// </summary>
        enum PSP2
        {
            Unknown,
            Validated,
            NotValidated
        }
    }
}
