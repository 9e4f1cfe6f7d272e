/*
 * Defines the JSON data contracts for groups, sites, grids and sensors, plus MainDisplayModel,
 * which reads them from a REST service. MainDisplayModel holds a base URL with trailing slashes
 * removed and one RestHTTP instance. Each list method appends a fixed path, sometimes with an id,
 * and passes it to RestHTTP.GetJson, which returns null rather than throwing when the request or
 * the parsing fails. The one write, SetCalibrationMode, goes through PostJson, which does not
 * catch, so its failures reach the caller as exceptions. The property view models at the end are
 * plain holders without serialization attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Net.NetworkInformation;

namespace Synergy.Management.Model
{
	/// <summary>
	/// DataContractJsonSerializer reads and writes each DataMember under its property name. A
	/// member missing from incoming JSON keeps its default.
	/// </summary>
	[DataContract]
	public class SelectedSensorViewModel
	{
		[DataMember]
		public int ID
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
		public string Name
		{
			get;
			set;
		}

		[DataMember]
		public int SensorType
		{
			get;
			set;
		}

		[DataMember]
		public string SerialNumber
		{
			get;
			set;
		}


		public SelectedSensorViewModel() { }
	}

	[DataContract]
	public class GroupItemViewModel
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
    }

	/// <summary>
	/// Adds a nullable ParentID to the id and name pair. ParentID stays null when the JSON carries
	/// no parent value.
	/// </summary>
	[DataContract]
	public class RecursiveGroupItemViewModel : GroupItemViewModel
	{
		[DataMember]
		public int? ParentID
		{
			get;
			set;
		}
	}

	[DataContract]
	public class SensorViewModel
	{
		[DataMember]
		public int ID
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

		[DataMember]
		public int PhysicalID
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

		/// <summary>
		/// AlarmStatus is an enum, so DataContractJsonSerializer carries it as its underlying
		/// number, not its name.
		/// </summary>
		[DataMember]
		public AlarmStatus Status
		{
			get;
			set;
		}

		[DataMember]
		public int TypeID
		{
			get;
			set;
		}

		[DataMember]
		public string Type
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
		public string Serial
		{
			get;
			set;
		}

        [DataMember]
        public DateTime? CalibrationDueDate
        {
            get;
            set;
        }

        [DataMember]
        public int? LoggingInterval
        {
            get;
            set;
        }

        [DataMember]
        public int GridID
        {
            get;
            set;
        }
    }

    public class MainDisplayModel
    {
        /// <summary>
        /// Base URL with no trailing slash or backslash. Every request URL is built as this value,
        /// then "/", then a path.
        /// </summary>
        private string ServiceUrl { get; set; }

        private RestHTTP Rest { get; set; }

        public MainDisplayModel(string url)
        {
            ServiceUrl = url.TrimEnd(new char[]{'\\', '/'});
            // Creating RestHTTP also sets the process-wide security protocol to TLS 1.2.
            Rest = new RestHTTP();
        }

        /// <summary>
        /// Returns null, not an empty list, when the request fails or the body cannot be parsed, so
        /// callers must check before enumerating.
        /// </summary>
        public IEnumerable<GroupItemViewModel> ListGroups()
        {
            var url = string.Format("{0}/groups", ServiceUrl);

            return Rest.GetJson<IEnumerable<GroupItemViewModel>>(url);
        }

		/// <summary>
		/// Same endpoint as ListGroups, but each item is read as RecursiveGroupItemViewModel, so
		/// ParentID is filled when the response includes it.
		/// </summary>
		public IEnumerable<RecursiveGroupItemViewModel> ListGroupsForExportTree()
		{
			var url = string.Format("{0}/groups", ServiceUrl);

			return Rest.GetJson<IEnumerable<RecursiveGroupItemViewModel>>(url);
		}

		public IEnumerable<SensorViewModel> ListGroupSensors(int groupId)
        {
            var url = string.Format("{0}/groupsensors/{1}", ServiceUrl, groupId);

            return Rest.GetJson<IEnumerable<SensorViewModel>>(url);
        }

        /// <summary>
        /// Uses a separate endpoint but the same SensorViewModel type. Any field the response
        /// leaves out keeps its default, e.g. null for Name or 0 for GridID.
        /// </summary>
        public IEnumerable<SensorViewModel> ListGroupSensorsMin(int groupId)
        {
            var url = string.Format("{0}/groupsensorsmin/{1}", ServiceUrl, groupId);

            return Rest.GetJson<IEnumerable<SensorViewModel>>(url);
        }

        public IEnumerable<RecursiveGroupItemViewModel> ListSites()
        {
            var url = string.Format("{0}/sites", ServiceUrl);

            return Rest.GetJson<IEnumerable<RecursiveGroupItemViewModel>>(url);
        }

        public IEnumerable<GroupItemViewModel> ListSiteGrids(int siteId)
        {
            var url = string.Format("{0}/grids/{1}", ServiceUrl, siteId);

            return Rest.GetJson <IEnumerable<GroupItemViewModel>>(url);
        }

		/// <summary>
		/// Same endpoint as ListSiteGrids, read with the ParentID-bearing type.
		/// </summary>
		public IEnumerable<RecursiveGroupItemViewModel> ListSiteGridsForExportTree(int siteId)
		{
			var url = string.Format("{0}/grids/{1}", ServiceUrl, siteId);

			return Rest.GetJson<IEnumerable<RecursiveGroupItemViewModel>>(url);
		}

		public IEnumerable<SensorViewModel> ListGridSensors(int gridId)
        {
            var url = string.Format("{0}/gridsensors/{1}", ServiceUrl, gridId);

            return Rest.GetJson<IEnumerable<SensorViewModel>>(url);
        }

        /// <summary>
        /// Takes no id, so the request covers whatever the endpoint returns for all grids.
        /// </summary>
        public IEnumerable<SensorViewModel> ListGridSensorsMin()
        {
            var url = string.Format("{0}/gridsensorsmin", ServiceUrl);

            return Rest.GetJson<IEnumerable<SensorViewModel>>(url);
        }

        /// <summary>
        /// Posts the credentials, sensor id and requested mode as one JSON body and returns the
        /// bool that the service sends back. A web error or an unparsable reply throws instead of
        /// returning false.
        /// </summary>
        public bool SetCalibrationMode(CredentialsRequest credentials, int id, bool calMode)
        {
            var url = string.Format("{0}/calibrationmode", ServiceUrl, id);

            var calibrationRequest = new CalibrationModeRequest{ Id = id, CalibrationMode = calMode, Credentials = credentials };

            return Rest.PostJson<CalibrationModeRequest, bool>(url, calibrationRequest);
        }

        /// <summary>
        /// Fetches the readings for one sensor and returns the text of the first entry. The out
        /// flag tells the caller which of the two reading strings was chosen.
        /// </summary>
        public string GetLatestReadings(int id, out bool inCalibrationMode)
        {
            var url = string.Format("{0}/readings/{1}", ServiceUrl, id);

            var readings = Rest.GetJson<IEnumerable<SensorReadings>>(url);

            // This branch handles both a failed GetJson, which gives null, and an empty array.
            // Only the first entry is used even if more arrive.
            if (readings != null && readings.Count() > 0)
            {
                var first = readings.First();

                inCalibrationMode = first.InCalibrationMode;

                // For example, an entry with InCalibrationMode true returns LatestRawReadings and
                // sets the flag to true. Otherwise the returned text is LatestReadings.
                if (inCalibrationMode)
                {
                    return first.LatestRawReadings;
                }
                else
                {
                    return first.LatestReadings;
                }
            }
            else
            {
                // With no data, the caller gets false and an empty string, never null.
                inCalibrationMode = false;
                return "";
            }
        }
    }

    public class SensorPropertyViewModel
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class SensorPropertiesViewModel
    {
        public IEnumerable<SensorPropertyViewModel> SensorProperties { get; set; }

        public IEnumerable<SensorPropertyViewModel> ChannelProperties { get; set; }

        public IEnumerable<SensorPropertyViewModel> CalibrationProperties { get; set; }
    }

    public class SensorPropertiesDisplayModel
    {
        public SensorPropertiesDisplayModel(string url)
        {
        }

        /// <summary>
        /// Appends a new name and value entry to list, which must not be null.
        /// </summary>
        private void AddSensorProperty ( ref List<SensorPropertyViewModel> list, string name, string value )
        {
            var slot = new SensorPropertyViewModel();
            slot.Name = name;
            slot.Value = value;
            list.Add(slot);
        }

    }

}
