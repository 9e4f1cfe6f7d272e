// Stands in for the Synergy management web service: the JSON shapes it keeps and answers, with the
// member names the Synergy model's DataContractJsonSerializer reads and writes.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SynergyService
{
    /// <summary>
    /// The in-memory store, seeded from SynergyServiceData.json. Audit, CalibrationAudit and
    /// Uploads start empty and keep what is posted.
    /// </summary>
    [DataContract]
    public class ServiceData
    {
        [DataMember] public bool IsCompliant { get; set; }
        [DataMember] public List<User> Users { get; set; }
        [DataMember] public List<Group> Sites { get; set; }
        [DataMember] public List<Group> Grids { get; set; }
        [DataMember] public List<Group> Groups { get; set; }
        [DataMember] public List<Sensor> Sensors { get; set; }
        [DataMember] public List<DescriptionRow> Descriptions { get; set; }
        [DataMember] public List<CalibrationValue> Calibrations { get; set; }
        [DataMember] public List<CalibrationValue> Defaults { get; set; }
        public List<AuditRequest> Audit { get; set; }
        public List<CalibrationAudit> CalibrationAudit { get; set; }
        public List<Reading> Uploads { get; set; }
    }

    /// <summary>
    /// A user; Password is the base64 text the model sends.
    /// </summary>
    [DataContract]
    public class User
    {
        [DataMember] public string Username { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public List<string> Permissions { get; set; }
    }

    /// <summary>
    /// A site, grid or group; ParentID is the parent group, or the site of a grid.
    /// </summary>
    [DataContract]
    public class Group
    {
        [DataMember] public int ID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public int? ParentID { get; set; }
    }

    /// <summary>
    /// A sensor as stored; CalibrationDueDate is kept as the "yyyy-MM-dd" text the model posts.
    /// </summary>
    [DataContract]
    public class Sensor
    {
        [DataMember] public int ID { get; set; }
        [DataMember] public int TxID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Serial { get; set; }
        [DataMember] public int TypeID { get; set; }
        [DataMember] public string Type { get; set; }
        [DataMember] public int GroupID { get; set; }
        [DataMember] public int GridID { get; set; }
        [DataMember] public int Status { get; set; }
        [DataMember] public string StatusText { get; set; }
        [DataMember] public bool InCalibrationMode { get; set; }
        [DataMember] public string LatestReadings { get; set; }
        [DataMember] public string LatestRawReadings { get; set; }
        [DataMember] public string CalibrationDueDate { get; set; }
        [DataMember] public int LogInterval { get; set; }
        [DataMember] public bool IsDefaultInterval { get; set; }
        [DataMember] public List<Channel> Channels { get; set; }
        [DataMember] public List<SR2Address> SR2 { get; set; }
    }

    /// <summary>
    /// One channel of a sensor; Type is the channel type code, TypeName its ChannelType name.
    /// </summary>
    [DataContract]
    public class Channel
    {
        [DataMember] public string TypeName { get; set; }
        [DataMember] public int Type { get; set; }
        [DataMember] public AlarmLevels Alarms { get; set; }
    }

    [DataContract]
    public class AlarmLevels
    {
        [DataMember] public float? High { get; set; }
        [DataMember] public bool HighEnabled { get; set; }
        [DataMember] public float? Low { get; set; }
        [DataMember] public bool LowEnabled { get; set; }
    }

    [DataContract]
    public class SR2Address
    {
        [DataMember] public string Address { get; set; }
        [DataMember] public int Port { get; set; }
    }

    /// <summary>
    /// A calibration description; its id is the field's number and its text the field's name.
    /// </summary>
    [DataContract]
    public class DescriptionRow
    {
        [DataMember] public int CalibrationDescriptionId { get; set; }
        [DataMember] public string CalibrationDescription { get; set; }
    }

    /// <summary>
    /// One calibration value of a sensor channel (ChannelNumber is one-based), or a default for a
    /// channel type (SensorId 0).
    /// </summary>
    [DataContract]
    public class CalibrationValue
    {
        [DataMember] public int SensorId { get; set; }
        [DataMember] public string SensorName { get; set; }
        [DataMember] public int SensorChannelType { get; set; }
        [DataMember] public int CalibrationDescriptionId { get; set; }
        [DataMember] public string CalibrationDescription { get; set; }
        [DataMember] public string SensorProperties { get; set; }
        [DataMember] public int ChannelNumber { get; set; }
        [DataMember] public float? Value { get; set; }
        [DataMember] public string AlternativeValue { get; set; }
    }

    /// <summary>
    /// One calibration field by name, as getCalibration answers and calibration receives it.
    /// </summary>
    [DataContract]
    public class CalibrationFieldValue
    {
        [DataMember] public string Field { get; set; }
        [DataMember] public float? Value { get; set; }
        [DataMember] public string Alternate { get; set; }
    }

    [DataContract]
    public class CalibrationAudit
    {
        [DataMember] public string ActivityName { get; set; }
        [DataMember] public string DateTime { get; set; }
        [DataMember] public string AuditUser { get; set; }
        [DataMember] public int ActivityType { get; set; }
        [DataMember] public string AdditionalInfo { get; set; }
        [DataMember] public string AdditionalInfoOrig { get; set; }
    }

    /// <summary>
    /// One uploaded row of logged readings.
    /// </summary>
    [DataContract]
    public class Reading
    {
        [DataMember] public int SensorID { get; set; }
        [DataMember] public int TxID { get; set; }
        [DataMember] public DateTime CaptureTime { get; set; }
        [DataMember] public float? Channel0 { get; set; }
        [DataMember] public float? Channel1 { get; set; }
        [DataMember] public float? Channel2 { get; set; }
        [DataMember] public float? Channel3 { get; set; }
    }

    [DataContract]
    public class SensorView
    {
        [DataMember] public int ID { get; set; }
        [DataMember] public bool InCalibrationMode { get; set; }
        [DataMember] public int PhysicalID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public int Status { get; set; }
        [DataMember] public int TypeID { get; set; }
        [DataMember] public string Type { get; set; }
        [DataMember] public string LatestReadings { get; set; }
        [DataMember] public string LatestRawReadings { get; set; }
        [DataMember] public string Serial { get; set; }
        [DataMember] public DateTime? CalibrationDueDate { get; set; }
        [DataMember] public int? LoggingInterval { get; set; }
        [DataMember] public int GridID { get; set; }
    }

    [DataContract]
    public class ReadingsView
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string LatestReadings { get; set; }
        [DataMember] public string LatestRawReadings { get; set; }
        [DataMember] public bool InCalibrationMode { get; set; }
    }

    [DataContract]
    public class TaskData
    {
        [DataMember] public int ID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Serial { get; set; }
        [DataMember] public int TxID { get; set; }
        [DataMember] public string ChannelTypeName0 { get; set; }
        [DataMember] public string ChannelTypeName1 { get; set; }
        [DataMember] public string ChannelTypeName2 { get; set; }
        [DataMember] public string ChannelTypeName3 { get; set; }
        [DataMember] public int LogInterval { get; set; }
        [DataMember] public bool IsDefaultInterval { get; set; }
    }

    /// <summary>
    /// Every posted request but Validate carries these.
    /// </summary>
    [DataContract]
    public class Credentials
    {
        [DataMember] public string Username { get; set; }
        [DataMember] public string Password { get; set; }
    }

    [DataContract]
    public class ValidateRequest
    {
        [DataMember] public string Username { get; set; }
        [DataMember] public int SensorId { get; set; }
        [DataMember] public string PermKey { get; set; }
    }

    [DataContract]
    public class CalibrationModeRequest : Credentials
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public bool CalibrationMode { get; set; }
    }

    [DataContract]
    public class SensorListRequest : Credentials
    {
        [DataMember] public List<int> Sensors { get; set; }
        [DataMember] public string NewCalibrationDate { get; set; }
    }

    [DataContract]
    public class CalibrationDataRequest : Credentials
    {
        [DataMember] public List<CalibrationValue> ChannelData { get; set; }
    }

    [DataContract]
    public class CalibrationAuditRequest : Credentials
    {
        [DataMember] public List<CalibrationAudit> AuditData { get; set; }
    }

    [DataContract]
    public class UploadRequest : Credentials
    {
        [DataMember] public int SensorID { get; set; }
        [DataMember] public List<Reading> ChannelData { get; set; }
    }

    /// <summary>
    /// An audit entry; also the base of the calibration and hardware serial requests.
    /// </summary>
    [DataContract]
    public class AuditRequest : Credentials
    {
        [DataMember] public int SensorID { get; set; }
        [DataMember] public int AuditEntryType { get; set; }
        [DataMember] public string AuditUser { get; set; }
        [DataMember] public string AuditText { get; set; }
        [DataMember] public string AuditTextLocalised { get; set; }
    }

    [DataContract]
    public class CalibrationRequest : AuditRequest
    {
        [DataMember] public int ChannelID { get; set; }
        [DataMember] public List<CalibrationFieldValue> Fields { get; set; }
    }

    [DataContract]
    public class HardwareSerialRequest : AuditRequest
    {
        [DataMember] public string OldSerial { get; set; }
        [DataMember] public string NewSerial { get; set; }
        [DataMember] public string SensorStatusText { get; set; }
    }
}
