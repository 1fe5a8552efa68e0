using System;
using System.Collections.Generic;

using System.Threading.Tasks;


using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Http;
using System.Net.Http.Headers;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Query filter for fetching Devices. Set-typed ID filters drop duplicate IDs before they are
    /// sent. Every bool here defaults to false, so a flag the caller never sets is requested as
    /// false. Several flags depend on each other: IncludeCompletedPMTasks needs IncludePMTasks or
    /// IncludeSRFormTasks, and DeviceTaskIds needs IncludeDeviceTasks. Set them together when
    /// changing a query.
    /// </summary>
    public class DevicesGet
    {

        /* Allows callers to specify the IDs of the Parent Contracts of the
           Devices to be returned by the query */
        [JsonPropertyName("contractIds")]
        public ISet<long> ContractIds { get; set; }









        /* Allows callers to specify the Internal IDs of the Devices to be returned
           by the query. If this Parameter is specified then only the Devices specified will be
           considered and all other filters will be ignored. There is a limit of 250,000 internal
           IDs that can be specified, if more are provided the request will be rejected. */
        [JsonPropertyName("deviceIds")]
        public ISet<long> DeviceIds { get; set; }

        /* Allows callers to specify a text string to search the Device Names of any Devices
           being returned. The Device Name of any Devices that are returned will contain the
           text string provided. The maximum suggested length for this parameter is 30
           characters. Queries with values exceeding this limit will time out. */
        [JsonPropertyName("deviceNameSearchText")]
        public string DeviceNameSearchText { get; set; }

        /* Allows callers to specify the IDs of any Device Tasks to be included in the response.
           If this parameter is specified then only the Devices with the Device Tasks specified will be retrieved.
           When specifying this parameter the caller must also set the Include Device Tasks
           Parameter to True. This parameter does not impact the Include PM Tasks and Include
           SR Form Tasks Parameters. Using this parameter limits the constraint applied in the
           Filter Attributes Parameter */
        [JsonPropertyName("deviceTaskIds")]
        public ISet<long> DeviceTaskIds { get; set; }

        /* Allows callers to indicate if the response should include completed PM Tasks.
           Where a value of True is specified then both complete and non complete PM Tasks are
           returned. Where a value of False is specified then only incomplete PM Tasks are
           returned. When specifying either of these parameters the caller must also indicate
           that PM Tasks or SR Form Tasks should be included in the response. This parameter
           does not impact the Include Device Tasks Parameter. */
        [JsonPropertyName("includeCompletedPMTasks")]
        public bool IncludeCompletedPMTasks { get; set; }

        /* Allows callers to indicate if the response should include Device Files. Where a
           value of True is specified then the fields defined as type file on the Device will be
           returned for any Devices returned by the query that have values */
        [JsonPropertyName("includeDeviceFileFields")]
        public bool IncludeDeviceFileFields { get; set; }

        /* Allows callers to indicate if the response should include Links. Where a value of
           True is specified then all the Links for each device being returned will be included
           in the response. */
        [JsonPropertyName("includeDeviceLinks")]
        public bool IncludeDeviceLinks { get; set; }

        /* Allows callers to indicate if the response should include Device Tasks. Where a
           value of True is specified then all the Device Tasks will be included in the xml
           response. Where a value of False is specified the Device Tasks will not be returned. */
        [JsonPropertyName("includeDeviceTasks")]
        public bool IncludeDeviceTasks { get; set; }

        /* Allows callers to indicate if the response should include PM Tasks. Where a value of
           True is specified then the PM Tasks will be returned. Where a value of False is
           specified then the PM Tasks will not be returned. The caller must always specify
           this parameter to True when the Include Completed PM Tasks parameter is specified. */
        [JsonPropertyName("includePMTasks")]
        public bool IncludePMTasks { get; set; }

        /* Allows callers to indicate if the response should include SR Form Tasks. Where a
           value of True is specified then the SR Form Tasks will be returned. Where a value of
           False is specified the SR Form Tasks will not be returned. The caller must always
           specify this parameter to True when the Include Completed PM Tasks parameter is
           specified. */
        [JsonPropertyName("includeSRFormTasks")]
        public bool IncludeSRFormTasks { get; set; }

        /// <summary>
        /// Defaults to false like the other include flags, so Service Request updates are only
        /// asked for when the caller sets this explicitly.
        /// </summary>
        [JsonPropertyName("includeSRUpdates")]
        public bool IncludeSRUpdates { get; set; }

        /* Allows Callers to indicate if the response should include Service Requests. Where a
           value of True is specified then all Service Requests where the Service Request is the
           subject of the Device Task being returned will be returned. Where a value of False is
           specified then the Service Request will not be returned. */
        [JsonPropertyName("includeSRs")]
        public bool IncludeSRs { get; set; }

        /* Allows callers to specify the IDs of any PM Tasks to be included in the response. If
           this parameter is specified then only the Devices with the PM Tasks specified will be
           retrieved. When specifying this parameter the caller should also indicate that PM
           Tasks should be included in the response. The Include PM Tasks and Include Device
           Tasks parameters do not impact this parameter. Using this parameter limits the
           constraint applied in the Filter Attributes Parameter */
        [JsonPropertyName("pmTaskIds")]
        public ISet<long> PmTaskIds { get; set; }

        /* Allows callers to specify the IDs of the Production Cells of the Devices to be returned
           by the query using this parameter */
        [JsonPropertyName("productionCellIds")]
        public ISet<long> ProductionCellIds { get; set; }

        /* Allows callers to specify the IDs of Service Requests with Devices being returned.
           If this parameter is specified then only the Devices with the Service Requests
           specified will be considered. */
        [JsonPropertyName("srIds")]
        public ISet<long> SrIds { get; set; }

        /* Allows callers to specify a date time value (in ISO8601 UTC format); The response
           will then be limited to devices that have received an update after the value
           specified. This is useful in making synchronisation calls to minimise the amount of
           data to be transferred in the response when making repeat queries */
        [JsonPropertyName("updatedAfter")]
        public DateTime? UpdatedAfter { get; set; }
    }
}
