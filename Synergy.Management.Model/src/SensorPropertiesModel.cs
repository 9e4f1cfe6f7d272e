/*
 * Holds the HTTP and JSON layer and the request and response contracts that travel through it.
 * RestHTTP turns objects into JSON with DataContractJsonSerializer and sends them with
 * HttpWebRequest. GetJson and DeSerializeJSON swallow web and serialization errors and return
 * default(T), while the POST methods let every error reach the caller. Most request types derive
 * from CredentialsRequest, so each posted body carries Username and Password next to its own
 * fields. The Credentials setter copies an existing credentials object into these fields, which is
 * why the list types take credentials in their constructors. Types without DataContract attributes
 * are serialized by the same serializer with all their public read/write properties.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using System.Windows.Forms;
using Synergy.Management.Model;
using System.Diagnostics;

#pragma warning disable
namespace Synergy.Management.Model
{
	/// <summary>
	/// Stateless helper: each call builds its own request, serializer and streams, so one instance
	/// can serve many calls in turn.
	/// </summary>
	public class RestHTTP
	{
		public RestHTTP()
		{
			// This setting is process-wide, so every later HTTPS request from any code in the
			// process is limited to TLS 1.2.
			System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
		}

		/// <summary>
		/// Serializes by the object's runtime type, not the declared type, so members of a subclass
		/// are written too. A null item throws.
		/// </summary>
		public string SerializeJSON(object item)
		{
			var ms = new MemoryStream();
			var ser = new DataContractJsonSerializer(item.GetType());
			ser.WriteObject(ms, item);
			// WriteObject leaves the stream position at the end. Without rewinding, ReadToEnd
			// would return an empty string.
			ms.Position = 0;
			var sr = new StreamReader(ms);
			string str = sr.ReadToEnd();
			sr.Close();
			ms.Close();
			return str;
		}

		/// <summary>
		/// Parses JSON into T. json must not be null, because the UTF-8 conversion of null throws
		/// outside the catch.
		/// </summary>
		public T DeSerializeJSON<T>(string json)
		{
			try
			{
				using (var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
				{
					ms.Position = 0;
					var ser = new DataContractJsonSerializer(typeof(T));
					var instance = (T)ser.ReadObject(ms);
					ms.Close();

					return instance;
				}
			}
			catch (SerializationException e)
			{
				Trace.WriteLine(e.Message);
				// Only serialization failures end here and are traced. The caller gets null for a
				// reference type, or 0 or false for a value type, which cannot be told apart from
				// a real zero.
				return default(T);
			}
		}

		/// <summary>
		/// Sends a GET and parses the whole response body as T. A connection failure or error
		/// status returns default(TResponse) instead of throwing.
		/// </summary>
		public TResponse GetJson<TResponse>(string url)
		{
			try
			{
				var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
				httpWebRequest.Method = "GET";

				// HttpWebRequest raises WebException for non-success status codes, so only
				// successful bodies reach the parser.
				var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				var streamReader = new StreamReader(httpWebResponse.GetResponseStream());
				var responseText = streamReader.ReadToEnd();
				streamReader.Close();
				httpWebResponse.Close();

				return DeSerializeJSON<TResponse>(responseText);
			}
			catch (WebException ex)
			{
				// An error status still carries a response, which must be closed to free the connection.
				if (ex.Response != null)
					ex.Response.Close();
				return default(TResponse);
			}
			catch (SerializationException)
			{
				// Unreachable in normal flow, since DeSerializeJSON already catches this type and
				// returns default itself.
				return default(TResponse);
			}
		}

		/// <summary>
		/// Serializes request to JSON, posts it and parses the reply as TResponse. Nothing here is
		/// caught, so network, status and parse errors all throw to the caller.
		/// </summary>
		public TResponse PostJson<TRequest, TResponse>(string url, TRequest request)
		{
			var requestSerializer = new DataContractJsonSerializer(typeof(TRequest));
			var responseSerializer = new DataContractJsonSerializer(typeof(TResponse));
			var stream = new MemoryStream();
			requestSerializer.WriteObject(stream, request);

			var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
			httpWebRequest.Method = "POST";
			httpWebRequest.ContentType = "application/json; charset=utf-8";
			// The serialized bytes are turned back into text so StreamWriter can write them.
			// StreamWriter's default UTF-8 encoding matches the declared charset.
			var json = System.Text.Encoding.UTF8.GetString(stream.ToArray());
			var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream());
			streamWriter.Write(json);
			// Closing the writer ends the request body and must happen before GetResponse is
			// called.
			streamWriter.Close();

			var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
			var streamReader = httpWebResponse.GetResponseStream();
			try
			{
				// The reply is parsed straight from the response stream without buffering it as
				// text.
				return (TResponse)responseSerializer.ReadObject(streamReader);
			}
			finally
			{
				// The finally block releases the stream and the connection even when parsing
				// throws.
				streamReader.Close();
				httpWebResponse.Close();
			}
		}

		/// <summary>
		/// Same send path as the generic overload, but returns the raw response text unparsed, so
		/// the caller decides how to read it.
		/// </summary>
		public string PostJson<TRequest>(string url, TRequest request)
		{
			var requestSerializer = new DataContractJsonSerializer(typeof(TRequest));
			var stream = new MemoryStream();
			requestSerializer.WriteObject(stream, request);

			var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
			httpWebRequest.Method = "POST";
			httpWebRequest.ContentType = "application/json; charset=utf-8";
			var json = System.Text.Encoding.UTF8.GetString(stream.ToArray());
			var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream());
			streamWriter.Write(json);
			streamWriter.Close();

			var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
			var streamReader = new StreamReader(httpWebResponse.GetResponseStream());
			var responseText = streamReader.ReadToEnd();
			streamReader.Close();
			httpWebResponse.Close();

			return responseText;
		}
		/// <summary>
		/// Posts a body that is already built, with the caller's content type. The text is written
		/// as UTF-8, whatever charset the content type names.
		/// </summary>
		public string Post(string url, string request, string contenttype)
		{
			var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
			httpWebRequest.Method = "POST";
			httpWebRequest.ContentType = contenttype;
			var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream());
			streamWriter.Write(request);
			streamWriter.Close();

			var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
			var streamReader = new StreamReader(httpWebResponse.GetResponseStream());
			var responseText = streamReader.ReadToEnd();
			streamReader.Close();
			httpWebResponse.Close();

			return responseText;
		}
	}

	/// <summary>
	/// Base for authenticated requests. DataContractJsonSerializer writes the base members Username
	/// and Password before the members each subclass adds.
	/// </summary>
	[DataContract]
	public class CredentialsRequest
	{
		[DataMember]
		public string Username
		{
			get;
			set;
		}

		[DataMember]
		public string Password
		{
			get;
			set;
		}

		/// <summary>
		/// Write-only and excluded from the JSON. Setting it copies both fields from another
		/// credentials object, which must not be null.
		/// </summary>
		[IgnoreDataMember]
		public CredentialsRequest Credentials
		{
			set
			{
				Username = value.Username;
				Password = value.Password;
			}
		}
	}

	[DataContract]
	public class ValidateUserRequest
	{
		[DataMember]
		public string Username
		{
			get;
			set;
		}

		[DataMember]
		public int SensorId
		{
			get;
			set;
		}

		[DataMember]
		public string PermKey
		{
			get;
			set;
		}
	}

	[DataContract]
	public class SR2Address
	{
		[DataMember]
		public string Address
		{
			get;
			set;
		}

		[DataMember]
		public int Port
		{
			get;
			set;
		}

		public override string ToString()
		{
			return string.Format("{0}:{1}", Address, Port);
		}
	}

	/// <summary>
	/// Inherits the AuditEntry fields and, through them, the credentials, so one body carries the
	/// audit record and the serial change together.
	/// </summary>
	[DataContract]
	public class HardwareSerialRequest : AuditEntry
	{
		[DataMember]
		public string OldSerial
		{
			get;
			set;
		}

		[DataMember]
		public string NewSerial
		{
			get;
			set;
		}

		[DataMember]
		public string SensorStatusText
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Body posted by MainDisplayModel.SetCalibrationMode. Its JSON holds Username, Password, Id
	/// and CalibrationMode.
	/// </summary>
	[DataContract]
	public class CalibrationModeRequest : CredentialsRequest
	{
		[DataMember]
		public int Id
		{
			get;
			set;
		}

		[DataMember]
		public bool CalibrationMode
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Item type for the readings endpoint. InCalibrationMode decides which of the two reading
	/// strings GetLatestReadings returns.
	/// </summary>
	[DataContract]
	public class SensorReadings
	{
		[DataMember]
		public int Id
		{
			get;
			set;
		}

		[DataMember]
		public string LatestReadings
		{
			get;
			set;
		}

		[DataMember]
		public string LatestRawReadings
		{
			get;
			set;
		}

		[DataMember]
		public bool InCalibrationMode
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Channel types arrive as name strings. The ChannelType0 to ChannelType3 properties turn them
	/// into ChannelType values each time they are read.
	/// </summary>
	[DataContract]
	public class TaskSensorData
	{
		[DataMember]
		public int ID
		{
			get;
			set;
		}

		[DataMember]
		public string Name
		{
			get;
			set;
		}

		[DataMember]
		public string Serial
		{
			get;
			set;
		}

		[DataMember]
		public int TxID
		{
			get;
			set;
		}

		[DataMember]
		public string ChannelTypeName0
		{
			get;
			set;
		}

		[DataMember]
		public string ChannelTypeName1
		{
			get;
			set;
		}

		[DataMember]
		public string ChannelTypeName2
		{
			get;
			set;
		}

		[DataMember]
		public string ChannelTypeName3
		{
			get;
			set;
		}

		[DataMember]
		public int LogInterval
		{
			get;
			set;
		}
		
		[DataMember]
		public bool IsDefaultInterval
		{
			get;
			set;
		}

		/// <summary>
		/// IgnoreDataMember keeps these derived values out of the JSON, so only the name strings
		/// travel.
		/// </summary>
		[IgnoreDataMember]
		public ChannelType ChannelType0
		{
			get
			{
				return GetChannelTypeFromName(ChannelTypeName0);
			}
		}

		[IgnoreDataMember]
		public ChannelType ChannelType1
		{
			get
			{
				return GetChannelTypeFromName(ChannelTypeName1);
			}
		}

		[IgnoreDataMember]
		public ChannelType ChannelType2
		{
			get
			{
				return GetChannelTypeFromName(ChannelTypeName2);
			}
		}

		[IgnoreDataMember]
		public ChannelType ChannelType3
		{
			get
			{
				return GetChannelTypeFromName(ChannelTypeName3);
			}
		}

		/// <summary>
		/// A null or empty name gives ChannelType.Unknown without parsing.
		/// </summary>
		private ChannelType GetChannelTypeFromName(string name)
		{
			var channelType = ChannelType.Unknown;

			if (name != null && name.Length > 0)
			{
				// Enum.Parse is case-sensitive here and throws ArgumentException for a name that
				// matches no member. A numeric string is taken as the underlying value.
				channelType = (ChannelType)Enum.Parse(typeof(ChannelType), name);
			}

			return channelType;
		}
	}

	[DataContract]
	public class CalibrationField
	{
		[DataMember]
		public string Field
		{
			get;
			set;
		}

		[DataMember]
		public Nullable<float> Value
		{
			get;
			set;
		}

		[DataMember]
		public string Alternate
		{
			get;
			set;
		}

		public CalibrationField()
		{
		}

		/// <summary>
		/// Stores the enum member's name as text, so the serialized Field holds a name such as the
		/// member's identifier, not its number.
		/// </summary>
		public CalibrationField(SynergyCalibrationField field, Nullable<float> value, string alternateValue = null)
		{
			Field = field.ToString();
			Value = value;
			Alternate = alternateValue;
		}
	}

	/// <summary>
	/// Each limit has its own enabled flag, so a value can be stored and still switched off. Either
	/// value may be null.
	/// </summary>
	[DataContract]
	public class ChannelAlarmLevels
	{
		[DataMember]
		public Nullable<float> High
		{
			get;
			set;
		}

		[DataMember]
		public bool HighEnabled
		{
			get;
			set;
		}

		[DataMember]
		public Nullable<float> Low
		{
			get;
			set;
		}

		[DataMember]
		public bool LowEnabled
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Audit record that also carries credentials. AuditEntryType is a plain int here.
	/// </summary>
	[DataContract]
	public class AuditEntry : CredentialsRequest
	{
		[DataMember]
		public int SensorID
		{
			get;
			set;
		}

		[DataMember]
		public int AuditEntryType
		{
			get;
			set;
		}

		[DataMember]
		public string AuditUser
		{
			get;
			set;
		}

		[DataMember]
		public string AuditText
		{
			get;
			set;
		}

		[DataMember]
		public string AuditTextLocalised
		{
			get;
			set;
		}
	}

	/// <summary>
	/// One channel's calibration change, with its audit and credential fields and the list of
	/// changed fields.
	/// </summary>
	[DataContract]
	public class CalibrationUpdate : AuditEntry
	{
		[DataMember]
		public int ChannelID
		{
			get;
			set;
		}

		[DataMember]
		public IEnumerable<CalibrationField> Fields
		{
			get;
			set;
		}
	}

	[DataContract]
	public class SensorChannelData
	{
		[DataMember]
		public int SensorID
		{
			get;
			set;
		}

		[DataMember]
		public int TxID
		{
			get;
			set;
		}

		[DataMember]
		public DateTime CaptureTime
		{
			get;
			set;
		}

		[DataMember]
		public Nullable<float> Channel0
		{
			get;
			set;
		}

		[DataMember]
		public Nullable<float> Channel1
		{
			get;
			set;
		}
		[DataMember]
		public Nullable<float> Channel2
		{
			get;
			set;
		}

		[DataMember]
		public Nullable<float> Channel3
		{
			get;
			set;
		}

		public SensorChannelData()
		{
		}

		/// <summary>
		/// Copies every argument unchanged. The channel values may be null for channels with no
		/// reading.
		/// </summary>
		public SensorChannelData(int sensorID, int txId, DateTime captureTime, float? channel0, float? channel1, float? channel2, float? channel3)
		{
			SensorID = sensorID;
			TxID = txId;
			CaptureTime = captureTime;
			Channel0 = channel0;
			Channel1 = channel1;
			Channel2 = channel2;
			Channel3 = channel3;
		}
	}

	/// <summary>
	/// Sends a batch of channel samples for one sensor with the caller's credentials.
	/// </summary>
	[DataContract]
	public class ChannelDataList : CredentialsRequest
	{
		[DataMember]
		public int SensorID
		{
			get;
			set;
		}

		[DataMember]
		public IEnumerable<SensorChannelData> ChannelData
		{
			get;
			set;
		}

		public ChannelDataList()
		{ }

		public ChannelDataList(CredentialsRequest credentials, int sensorId, IEnumerable<SensorChannelData> data)
		{
			// Copies Username and Password from credentials, which must not be null.
			Credentials = credentials;
			ChannelData = data;
			SensorID = sensorId;
		}
	}

	[DataContract]
	public class SensorCalibrationDataList : CredentialsRequest
	{
		[DataMember]
		public IEnumerable<int> Sensors
		{
			get;
			set;
		}
		
		[DataMember]
		public string NewCalibrationDate
		{
			get;
			set;
		}

		public SensorCalibrationDataList()
		{ }

		/// <summary>
		/// This overload leaves NewCalibrationDate null, so the JSON carries a null date.
		/// </summary>
		public SensorCalibrationDataList(CredentialsRequest credentials, List<int> data)
		{
			Credentials = credentials;
			Sensors = data;
		}

		public SensorCalibrationDataList(CredentialsRequest credentials, List<int> data, DateTime dateTime)
		{
			Credentials = credentials;
			Sensors = data;
			// The date is sent as an ISO-style string, e.g. 2 March 2024 becomes "2024-03-02", in
			// the Gregorian calendar whatever the current culture.
			NewCalibrationDate = dateTime.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
		}
	}


	/// <summary>
	/// Has no contract attributes, so the serializer writes all of its public read/write properties
	/// by name.
	/// </summary>
	public class SensorChannelCalibrationData
	{
		public int SensorId { get; set; }

		public string SensorName { get; set; }

		public int SensorChannelType { get; set; }

		public int CalibrationDescriptionId { get; set; }

		public string CalibrationDescription { get; set; }

		public string SensorProperties { get; set; }

		public int ChannelNumber { get; set; }

		public Nullable<float> Value { get; set; }

		public string AlternativeValue { get; set; }
	}

	public class CalibrationDesriptionTable
	{
		public int CalibrationDescriptionId { get; set; }

		public string CalibrationDescription { get; set; }
	}

	public class CalibrationChangeAudit
	{
		public string ActivityName { get; set; }
		/// <summary>
		/// Kept as text, so the serializer passes on whatever format the sender used, without date
		/// conversion.
		/// </summary>
		public string DateTime { get; set; }
		public string AuditUser { get; set; }
		public int ActivityType { get; set; }
		public string AdditionalInfo { get; set; }
		public string AdditionalInfoOrig { get; set; }
	}


	/// <summary>
	/// Credentials plus a list of per-channel calibration rows. The rows are serialized by property
	/// name, since their type has no contract attributes.
	/// </summary>
	[DataContract]
	public class CalibrationDataList : CredentialsRequest
	{
		[DataMember]
		public IEnumerable<SensorChannelCalibrationData> ChannelData
		{
			get;
			set;
		}

		public CalibrationDataList()
		{ }

		public CalibrationDataList(CredentialsRequest credentials, IEnumerable<SensorChannelCalibrationData> data)
		{
			Credentials = credentials;
			ChannelData = data;
		}
	}

	/// <summary>
	/// Credentials plus a list of audit rows, built the same way as CalibrationDataList.
	/// </summary>
	[DataContract]
	public class AuditDataList : CredentialsRequest
	{
		[DataMember]
		public IEnumerable<CalibrationChangeAudit> AuditData
		{
			get;
			set;
		}

		public AuditDataList()
		{ }
		public AuditDataList(CredentialsRequest credentials, IEnumerable<CalibrationChangeAudit> data)
		{
			Credentials = credentials;
			AuditData = data;
		}
	}
}
