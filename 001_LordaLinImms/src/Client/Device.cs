using System.Collections.Generic;
using System.Text.Json.Serialization;


namespace LordaLin.Imms.Client;


///<summary>
/// Devices form a finite (non-infinite) hierarchical system. Devices will be classified by a Device Type, and a Device Type dictates an abstract template for the device's system in the system hierarchy. For example, a Drive Shaft Assembly (system) may contain equipment such as Bearings, Belts and Pulleys (equipment). Devices can be rearranged and moved like file folders in a File Explorer.
///</summary>
///<remarks>
/// Fields should be set on the Device... things like Make, Model and Serial #
/// The overall completeness should be measured against adherance to the device type
///</remarks>
public partial class Device_DTO : DeviceBase_DTO{
    public Device_DTO() {
        ClassCode = "a5b06d07033152489016aa91f8ed1372";
    }

    /// <summary>
    /// Specifies the time when an asset exchange takes place.
    /// default: None
    /// </summary>
    [JsonPropertyName("assetValidationTime")]
    public System.DateTime? AssetValidationTime { get; set; }


    /// <summary>
    /// Choice fields
    /// </summary>
    [JsonPropertyName("choiceFields")]
    public ICollection<LordaLin.Imms.Client.DeviceAttributeChoice_DTO>?
        ChoiceFields { get; set; }


    /// <summary>
    /// Compositions
    /// default: None
    /// </summary>
    [JsonPropertyName("compositionCompliance")]
    public ICollection<LordaLin.Imms.Client.DeviceCompositionCompliance_DTO>?
        CompositionCompliance { get; set; }


    /// <summary>
    /// Date at which the compositions were validated. This will be used to prevent a two-hour lock during which users cannot edit the device on web due to validation behavior
    /// default: None
    /// </summary>
    [JsonPropertyName("compositionValidationDate")]
    public System.DateTime? CompositionValidationDate { get; set; }


    /// <summary>
    /// Contracts this device is valid for
    /// </summary>
    [JsonPropertyName("contracts")]
    public ICollection<LordaLin.Imms.Client.DeviceContract_DTO>?
        Contracts { get; set; }


    /// <summary>
    /// Tasks related to this device
    /// </summary>
    [JsonPropertyName("deviceTasks")]
    public ICollection<LordaLin.Imms.Client.DeviceTask_DTO>? DeviceTasks { get; set; }


    /// <summary>
    /// Double Fields
    /// </summary>
    [JsonPropertyName("doubleFields")]
    public ICollection<LordaLin.Imms.Client.DeviceAttributeDouble_DTO>?
        DoubleFields { get; set; }


    /// <summary>
    /// File Fields
    /// </summary>
    [JsonPropertyName("fileFields")]
    public ICollection<LordaLin.Imms.Client.DeviceAttributeFile_DTO>?
        FileFields { get; set; }


    /// <summary>
    /// Incompliances
    /// default: None
    /// </summary>
    [JsonPropertyName("incompliances")]
    public ICollection<LordaLin.Imms.Client.DeviceIncompliance_DTO>?
        Incompliances { get; set; }


    /// <summary>
    /// Long Fields
    /// </summary>
    [JsonPropertyName("longFields")]
    public ICollection<LordaLin.Imms.Client.DeviceAttributeLong_DTO>?
        LongFields { get; set; }


    /// <summary>
    /// Marked for Purge
    /// default: None
    /// </summary>
    [JsonPropertyName("markedForPurge")]
    public bool MarkedForPurge { get; set; }


    /// <summary>
    /// Currently unused - but required by UI. Sets Device Type ID
    /// default: None
    /// </summary>
    [JsonPropertyName("modelName")]
    public string? ModelName { get; set; }


    /// <summary>
    /// PM Plan devices
    /// default: None
    /// </summary>
    [JsonPropertyName("pmPlanDevices")]
    public ICollection<LordaLin.Imms.Client.PMPlanDevice_DTO>?
        PmPlanDevices { get; set; }


    /// <summary>
    /// Prevents the device from being flagged as non-compliant for missing or invalid compositions
    /// default: None
    /// </summary>
    [JsonPropertyName("preventCompositionValidation")]
    public bool PreventCompositionValidation { get; set; }


    /// <summary>
    /// Problem SRs
    /// </summary>
    [JsonPropertyName("problemSRs")]
    public long ProblemSRs { get; set; }


    /// <summary>
    /// State Updates
    /// default: None
    /// </summary>
    [JsonPropertyName("stateUpdateRecords")]
    public ICollection<LordaLin.Imms.Client.DeviceStateUpdateRecord_DTO>?
        StateUpdateRecords { get; set; }


    /// <summary>
    /// String Fields
    /// </summary>
    [JsonPropertyName("stringFields")]
    public ICollection<LordaLin.Imms.Client.DeviceAttributeString_DTO>?
        StringFields { get; set; }


    /// <summary>
    /// Date Fields
    /// </summary>
    [JsonPropertyName("timeFields")]
    public ICollection<LordaLin.Imms.Client.DeviceAttributeDatetime_DTO>?
        TimeFields { get; set; }


    /// <summary>
    /// Device group if exists, else null
    /// </summary>
    [JsonPropertyName("topMostDeviceGroup")]
    public Device_DTO? TopMostDeviceGroup { get; set; }


    /// <summary>
    /// Device system if exists, else null
    /// </summary>
    [JsonPropertyName("topMostDeviceSystem")]
    public Device_DTO? TopMostDeviceSystem { get; set; }


    /// <summary>
    /// WorkProgressRepots
    /// </summary>
    [JsonPropertyName("workProgressReports")]
    public ICollection<LordaLin.Imms.Client.WorkProgressReport_DTO>?
        WorkProgressReports { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class Device_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
/**
 * Represents a device
 */
public partial class Device_MDTO : Device_DTO{
    public Device_MDTO() {
        ClassCode = "da1b9fdfa7594f188202fa282ee067ff";
    }

    /// <summary>
    /// Number of Active Children
    /// </summary>
    [JsonPropertyName("activeChildrenCount")]
    public int ActiveChildrenCount { get; set; }


    /// <summary>
    /// Device updates
    /// </summary>
    [JsonPropertyName("allUpdates")]
    public ICollection<LordaLin.Imms.Client.ImmsEntityUpdate_DTO>?
        AllUpdates { get; set; }


    /// <summary>
    /// Drawing
    /// </summary>
    [JsonPropertyName("drawings")]
    public ICollection<LordaLin.Imms.Client.Drawing_DTO>? Drawings { get; set; }


    /// <summary>
    /// Illegal Attribute IDs
    /// </summary>
    [JsonPropertyName("notPermittedAttributesWithValues")]
    public ICollection<long>? NotPermittedAttributesWithValues { get; set; }


    /// <summary>
    /// Proxy for provides conent
    /// </summary>
    [JsonPropertyName("provides")]
    public LordaLin.Imms.Client.DeviceLink_DTO? Provides { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class Device_MDTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
public partial class Device_PDTO : Hierarchical_PDTO{
    public Device_PDTO() {
    }

    /// <summary>
    /// The device's asset parent information - regardless of hierarchy. Read-only; ignored for create/update
    /// </summary>
    [JsonPropertyName("asset")]
    public LordaLin.Imms.Client.DeviceAsset_PDTO? Asset { get; set; }


    /// <summary>
    /// Reference a set of contracts if the device is **currently** under warranty... if it's not, and the client wishes to force this into a planning module, they can specify an empty value, or not send the value
    /// default: None
    /// </summary>
    [JsonPropertyName("contractIds")]
    public ICollection<long>? ContractIds { get; set; }


    /// <summary>
    /// When the device was created in the system
    /// </summary>
    [JsonPropertyName("created")]
    public System.DateTime? Created { get; set; }


    /// <summary>
    /// A list of custom device attribute values and other attributes.
    /// </summary>
    [JsonPropertyName("customFieldValues")]
    public IList<LordaLin.Imms.Client.EavValue_PDTO>? CustomFieldValues { get; set; }


    /// <summary>
    /// The name of the device
    /// </summary>
    [JsonPropertyName("displayName")]
    public string? DisplayName { get; set; }


    /// <summary>
    /// The device's physical location
    /// </summary>
    [JsonPropertyName("location")]
    public LordaLin.Imms.Client.Location_PDTO? Location { get; set; }


    /// <summary>
    /// The parent system this device resides within, or the name of the facility (if defining the highest-level system)
    /// </summary>
    [JsonPropertyName("parent")]
    public LordaLin.Imms.Client.Generic_PDTO? Parent { get; set; }


    /// <summary>
    /// The device's lifecycle state
    /// </summary>
    [JsonPropertyName("state")]
    public LordaLin.Imms.Client.EntityState_PDTO? State { get; set; }


    /// <summary>
    /// The device's user friendly tag
    /// </summary>
    [JsonPropertyName("tag")]
    public string? Tag { get; set; }


    /// <summary>
    /// The type of device
    /// </summary>
    [JsonPropertyName("type")]
    public LordaLin.Imms.Client.Generic_PDTO? Type { get; set; }


    /// <summary>
    /// When the device was last updated, as a timestamp
    /// </summary>
    [JsonPropertyName("updated")]
    public System.DateTime? Updated { get; set; }
}

/// <summary>Simplified Version of DeviceAccDrawing_DTO for lists</summary>
public partial class DeviceAccDrawing_MDTO : EntityWithId_DTO{
    public DeviceAccDrawing_MDTO() {
    }

    /// <summary>
    /// URL to entity drawings viewer
    /// </summary>
    [JsonPropertyName("modelViewerUrl")]
    public string? ModelViewerUrl { get; set; }
}

public partial class DeviceAsset_PDTO : Hierarchical_PDTO{
    public DeviceAsset_PDTO() {
    }

    /// <summary>
    /// The make of the device
    /// </summary>
    [JsonPropertyName("make")]
    public string? Make { get; set; }


    /// <summary>
    /// The model of the device
    /// </summary>
    [JsonPropertyName("model")]
    public string? Model { get; set; }


    /// <summary>
    /// The serial number of the asset
    /// </summary>
    [JsonPropertyName("serialNum")]
    public string? SerialNum { get; set; }


    /// <summary>
    /// The asset's state
    /// </summary>
    [JsonPropertyName("state")]
    public LordaLin.Imms.Client.EntityState_PDTO? State { get; set; }


    /// <summary>
    /// The asset's user friendly tag
    /// </summary>
    [JsonPropertyName("tag")]
    public string? Tag { get; set; }


    /// <summary>
    /// The type of asset
    /// </summary>
    [JsonPropertyName("type")]
    public LordaLin.Imms.Client.Generic_PDTO? Type { get; set; }
}

/// <summary>
/// Job-state object for asset compliance calculation
/// </summary>
public partial class DeviceAssetComplianceJob_DTO : JobState_DTO{
    public DeviceAssetComplianceJob_DTO() {
        ClassCode = "6a4f01b221dc9cfd26f60bf4b755400f";
    }

    /// <summary>
    /// The device whose compliance is calculated
    /// </summary>
    [JsonPropertyName("device")]
    public LordaLin.Imms.Client.Device_DTO? Device { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAssetComplianceJob_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
public partial class DeviceAssetRemove{
    public DeviceAssetRemove() {
    }

    /// <summary>
    /// The asset to remove
    /// </summary>
    [JsonPropertyName("assetId")]
    public long? AssetId { get; set; }


    /// <summary>
    /// The automatically generated transition that might go along with the removal
    /// </summary>
    [JsonPropertyName("assetTransitionId")]
    public long? AssetTransitionId { get; set; }


    /// <summary>
    /// The condition report to use in assigning the asset (if the intent is to go around the normal asset assigning process)
    /// </summary>
    [JsonPropertyName("conditionId")]
    public long? ConditionId { get; set; }


    /// <summary>
    /// The date on which the removal is effective in UTC milliseconds epoch time
    /// </summary>
    [JsonPropertyName("date")]
    public System.DateTime? Date { get; set; }


    /// <summary>
    /// The device with the asset to remove
    /// </summary>
    [JsonPropertyName("deviceId")]
    public long? DeviceId { get; set; }


    /// <summary>
    /// The location to send the asset once it is removed
    /// </summary>
    [JsonPropertyName("locationId")]
    public long? LocationId { get; set; }
}
public partial class DeviceAssetSet{
    public DeviceAssetSet() {
    }

    /// <summary>
    /// The asset to add to the device
    /// </summary>
    [JsonPropertyName("assetId")]
    public long? AssetId { get; set; }


    /// <summary>
    /// The automatically generated transition that might go along with the assignment. If the asset was already assigned, no transition is created
    /// </summary>
    [JsonPropertyName("assetTransitionId")]
    public long? AssetTransitionId { get; set; }


    /// <summary>
    /// The date on which this is effective in UTC millisecond epoch time
    /// </summary>
    [JsonPropertyName("date")]
    public System.DateTime? Date { get; set; }


    /// <summary>
    /// The device to set the asset to
    /// </summary>
    [JsonPropertyName("deviceId")]
    public long? DeviceId { get; set; }
}
public partial class DeviceAttribute_DTO : EavAttribute_DTO{
    public DeviceAttribute_DTO() {
        ClassCode = "503913a48ae46f217395e5142d8d8180";
    }

    /// <summary>
    /// Contracts that apply to this device - if any
    /// </summary>
    [JsonPropertyName("contracts")]
    public ICollection<LordaLin.Imms.Client.DeviceAttributeContract_DTO>?
        Contracts { get; set; }


    /// <summary>
    /// Extra information to store for the attribute, such as images to display for choice options
    /// </summary>
    [JsonPropertyName("historyFiles")]
    public ICollection<LordaLin.Imms.Client.DeviceHistoryFile_DTO>?
        HistoryFiles { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAttribute_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
public partial class DeviceAttribute_MDTO : DeviceAttribute_DTO{
    public DeviceAttribute_MDTO() {
        ClassCode = "7cc67f070c45413c8a07b174d2f8121d";
    }

    /// <summary>
    /// Choices based on other parameters
    /// </summary>
    [JsonPropertyName("choiceConditions")]
    public ICollection<LordaLin.Imms.Client.DeviceAttributeConditionChoice_DTO>?
        ChoiceConditions { get; set; }


    /// <summary>
    /// Whether this value can be set on all devices
    /// </summary>
    [JsonPropertyName("global")]
    public bool Global { get; set; }


    /// <summary>
    /// Choices based on the device's location
    /// </summary>
    [JsonPropertyName("locationChoiceConditions")]
    public ICollection<LordaLin.Imms.Client.DeviceAttributeLocationChoice_DTO>?
        LocationChoiceConditions { get; set; }


    /// <summary>
    /// Location types for which this value can be set
    /// </summary>
    [JsonPropertyName("locationTypes")]
    public ICollection<LordaLin.Imms.Client.DeviceAttributeLocationType_DTO>?
        LocationTypes { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAttribute_MDTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
///<summary>
/// Choice attribute values specific to devices.
///</summary>
public partial class DeviceAttributeChoice_DTO : EavChoiceValue_DTO{
    public DeviceAttributeChoice_DTO() {
        ClassCode = "ef24807f6987ae53f56c67b184a5e262";
    }

    /// <summary>
    /// The device with which the value is associated.
    /// </summary>
    [JsonPropertyName("device")]
    public LordaLin.Imms.Client.Device_DTO? Device { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAttributeChoice_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
///<summary>
/// Device-specific attribute choice set.
///</summary>
public partial class DeviceAttributeChoiceSet_DTO : ChoiceSet_DTO{
    public DeviceAttributeChoiceSet_DTO() {
        ClassCode = "53526e6865cd44f9311573755daff960";
    }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAttributeChoiceSet_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
public partial class DeviceAttributeConditionChoice_DTO : EavAttributeConditionChoice_DTO{
    public DeviceAttributeConditionChoice_DTO() {
        ClassCode = "92d3f9b1dbe348066c15e767c4fbdb6a";
    }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAttributeConditionChoice_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
public partial class DeviceAttributeContract_DTO : EavAttributeContract_DTO{
    public DeviceAttributeContract_DTO() {
        ClassCode = "e1b7575ef329365c443232948826320b";
    }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAttributeContract_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
///<summary>
/// Date/time attribute values specific to devices.
///</summary>
public partial class DeviceAttributeDatetime_DTO : EavDatetime_DTO{
    public DeviceAttributeDatetime_DTO() {
        ClassCode = "d40ccf897accc826221adbc333bacfff";
    }

    /// <summary>
    /// The device with which the value is associated.
    /// </summary>
    [JsonPropertyName("device")]
    public LordaLin.Imms.Client.Device_DTO? Device { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAttributeDatetime_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
///<summary>
/// Double attribute values specific to devices.
///</summary>
public partial class DeviceAttributeDouble_DTO : EavDouble_DTO{
    public DeviceAttributeDouble_DTO() {
        ClassCode = "56942131edf581829395baf71e37ec55";
    }

    /// <summary>
    /// The device with which the value is associated.
    /// </summary>
    [JsonPropertyName("device")]
    public LordaLin.Imms.Client.Device_DTO? Device { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAttributeDouble_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
///<summary>
/// File type attribute values specific to devices.
///</summary>
public partial class DeviceAttributeFile_DTO : EavFile_DTO{
    public DeviceAttributeFile_DTO() {
        ClassCode = "e13119827b47bba2e12979aa3697e905";
    }

    /// <summary>
    /// The device with which the value is associated.
    /// </summary>
    [JsonPropertyName("device")]
    public LordaLin.Imms.Client.Device_DTO? Device { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAttributeFile_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
public partial class DeviceAttributeGroup_DTO : AttributeGroup_DTO{
    public DeviceAttributeGroup_DTO() {
        ClassCode = "4b8d8517c1e645ffa5a8e599aa062eab";
    }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAttributeGroup_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
public partial class DeviceAttributeLocationChoice_DTO : EavAttributeConditionChoice_DTO{
    public DeviceAttributeLocationChoice_DTO() {
        ClassCode = "1f092fb0ee05002f645e78ed10aef3d8";
    }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAttributeLocationChoice_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
public partial class DeviceAttributeLocationType_DTO : EavAttributeCondition_DTO{
    public DeviceAttributeLocationType_DTO() {
        ClassCode = "8b858aad1e3393dfb60d193d4c91ec22";
    }

    /// <summary>
    /// Location type required to use attribute
    /// </summary>
    [JsonPropertyName("locationType")]
    public LordaLin.Imms.Client.LocationType_DTO? LocationType { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAttributeLocationType_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
///<summary>
/// Long attribute values specific to devices.
///</summary>
public partial class DeviceAttributeLong_DTO : EavLong_DTO{
    public DeviceAttributeLong_DTO() {
        ClassCode = "19fa33a96420751c1bc222cd1a0f6330";
    }

    /// <summary>
    /// The device with which the value is associated.
    /// </summary>
    [JsonPropertyName("device")]
    public LordaLin.Imms.Client.Device_DTO? Device { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAttributeLong_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
///<summary>
/// String attribute values specific to devices.
///</summary>
public partial class DeviceAttributeString_DTO : EavString_DTO{
    public DeviceAttributeString_DTO() {
        ClassCode = "4edd2cfee06d02253292679336c0f50e";
    }

    /// <summary>
    /// The device with which the value is associated.
    /// </summary>
    [JsonPropertyName("device")]
    public LordaLin.Imms.Client.Device_DTO? Device { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceAttributeString_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
///<summary>
/// Database object for representing a device or device system.
///</summary>
///<remarks>
/// Cached control status
///
/// This is used to combine the deviceStateCache.state with
/// CONTROL_TEST_FLP and any new CONTROL_* type survalliance controls
///</remarks>
public partial class DeviceBase_DTO : HierarchicalObject_DTO<LordaLin.Imms.Client.Device_DTO>, IHasLastModified {
    public DeviceBase_DTO() {
        ClassCode = "40dbf23605ca2d823f2b7bac49f055ff";
    }

    /// <summary>
    /// Asset state if exists, else null.
    /// </summary>
    [JsonPropertyName("asset")]
    public LordaLin.Imms.Client.Asset_DTO? Asset { get; set; }


    /// <summary>
    /// BuildId
    /// </summary>
    [JsonPropertyName("buildId")]
    public int BuildId { get; set; }


    /// <summary>
    /// Create timestamp
    /// </summary>
    [JsonPropertyName("created")]
    public System.DateTime? Created { get; set; }


    /// <summary>
    /// The user who created this record
    /// </summary>
    [JsonPropertyName("createdBy")]
    public LordaLin.Imms.Client.User_DTO? CreatedBy { get; set; }


    /// <summary>
    /// A device's underlying 'criticality' - it's ranking as a crituical device. This value directly affects the rate of work that must be maintained with this device's equipment.
    /// </summary>
    [JsonPropertyName("criticality")]
    public LordaLin.Imms.Client.Criticality? Criticality { get; set; }


    /// <summary>
    /// When criticality comes from Planning then it is a numeric value
    /// </summary>
    [JsonPropertyName("criticalityNum")]
    public int? CriticalityNum { get; set; }


    /// <summary>
    /// Generically parsable custom field values...  Converted into the proper type by the UI
    /// </summary>
    [JsonPropertyName("customFieldValues")]
    public IList<LordaLin.Imms.Client.EavValue_DTO>? CustomFieldValues { get; set; }


    /// <summary>
    /// The human-readable name of the device
    /// </summary>
    [JsonPropertyName("displayName")]
    public string? DisplayName { get; set; }


    /// <summary>
    /// Last modified timestamp (can be one of many different actions)
    /// </summary>
    [JsonPropertyName("lastModified")]
    public System.DateTime? LastModified { get; set; }


    /// <summary>
    /// Last state update classification
    /// </summary>
    [JsonPropertyName("lastStateUpdate")]
    public LordaLin.Imms.Client.DeviceStateUpdateRecord_DTO? LastStateUpdate { get; set; }


    /// <summary>
    /// Last update classification, regardless of kind - can be state, asset or location update
    /// </summary>
    [JsonPropertyName("lastUpdate")]
    public LordaLin.Imms.Client.DeviceUpdate_DTO? LastUpdate { get; set; }


    /// <summary>
    /// The lead time profile id
    /// </summary>
    [JsonPropertyName("leadTimeProfile")]
    public LordaLin.Imms.Client.DefaultLeadTimeProfile_DTO? LeadTimeProfile { get; set; }


    /// <summary>
    /// Warranty contract? Else null
    /// </summary>
    [JsonPropertyName("leadTimeProfileContract")]
    public LordaLin.Imms.Client.Contract_DTO? LeadTimeProfileContract { get; set; }


    /// <summary>
    /// The device's physical location (if not controlled by an asset instance)
    /// </summary>
    [JsonPropertyName("location")]
    public LordaLin.Imms.Client.Location_DTO? Location { get; set; }


    /// <summary>
    /// The state of the device itself
    /// </summary>
    [JsonPropertyName("state")]
    public LordaLin.Imms.Client.DeviceState_DTO? State { get; set; }


    /// <summary>
    /// A user friendly name - available to cross reference with facilities legacy tag names and numbers.
    /// </summary>
    [JsonPropertyName("tag")]
    public string? Tag { get; set; }


    /// <summary>
    /// Assembly template for this system, if it's part of a system. (Null for single equipment device with no systems)
    /// </summary>
    [JsonPropertyName("template")]
    public LordaLin.Imms.Client.AssemblyTemplateElement_DTO? Template { get; set; }


    /// <summary>
    /// The device category that defines this device and its system and classification within the system.
    /// </summary>
    [JsonPropertyName("type")]
    public LordaLin.Imms.Client.DeviceType_DTO? Type { get; set; }


    /// <summary>
    /// Updated timestamp for saves to this record; some things like state update will update the lastModified timestamp
    /// </summary>
    [JsonPropertyName("updated")]
    public System.DateTime? Updated { get; set; }


    /// <summary>
    /// The user who created this record
    /// </summary>
    [JsonPropertyName("updatedBy")]
    public LordaLin.Imms.Client.User_DTO? UpdatedBy { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceBase_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
public partial class DeviceBasedTask_PDTO : GenericDescribed_PDTO{
    public DeviceBasedTask_PDTO() {
    }

    /// <summary>
    /// The person who completed the task
    /// </summary>
    [JsonPropertyName("completedBy")]
    public LordaLin.Imms.Client.Generic_PDTO? CompletedBy { get; set; }


    /// <summary>
    /// The contract applied to the task
    /// </summary>
    [JsonPropertyName("contract")]
    public LordaLin.Imms.Client.GenericDescribed_PDTO? Contract { get; set; }


    /// <summary>
    /// The date at which the task was completed
    /// </summary>
    [JsonPropertyName("dateCompleted")]
    public System.DateTime? DateCompleted { get; set; }


    /// <summary>
    /// The device the task is related to
    /// </summary>
    [JsonPropertyName("device")]
    public LordaLin.Imms.Client.GenericDescribed_PDTO? Device { get; set; }


    /// <summary>
    /// Derived property based on the device's type
    /// </summary>
    [JsonPropertyName("deviceType")]
    public LordaLin.Imms.Client.GenericDescribed_PDTO? DeviceType { get; set; }


    /// <summary>
    /// The date the task should be completed by
    /// </summary>
    [JsonPropertyName("dueDate")]
    public System.DateTime? DueDate { get; set; }


    /// <summary>
    /// The location of the device at the time of task creation
    /// </summary>
    [JsonPropertyName("location")]
    public LordaLin.Imms.Client.Location_PDTO? Location { get; set; }


    /// <summary>
    /// The result of the task
    /// </summary>
    [JsonPropertyName("result")]
    public string? Result { get; set; }


    /// <summary>
    /// The ID number of the service request, if referencing a database record
    /// </summary>
    [JsonPropertyName("srId")]
    public long? SrId { get; set; }


    /// <summary>
    /// The status of the task
    /// </summary>
    [JsonPropertyName("status")]
    public string? Status { get; set; }


    /// <summary>
    /// The template type for the task, if applicable
    /// </summary>
    [JsonPropertyName("templateType")]
    public LordaLin.Imms.Client.GenericDescribed_PDTO? TemplateType { get; set; }


    /// <summary>
    /// The unit of measure used to track the task
    /// </summary>
    [JsonPropertyName("unitOfMeasure")]
    public string? UnitOfMeasure { get; set; }


    /// <summary>
    /// The estimate associated with the task, if applicable
    /// </summary>
    [JsonPropertyName("unitsEstimate")]
    public double? UnitsEstimate { get; set; }


    /// <summary>
    /// A list of the values associated with the task, if applicable
    /// </summary>
    [JsonPropertyName("values")]
    public IList<LordaLin.Imms.Client.EavValue_PDTO>? Values { get; set; }


    /// <summary>
    /// The work form associated with the task, if applicable
    /// </summary>
    [JsonPropertyName("workForm")]
    public LordaLin.Imms.Client.GenericDescribed_PDTO? WorkForm { get; set; }


    /// <summary>
    /// The workform revision to use
    /// </summary>
    [JsonPropertyName("workFormRevision")]
    public LordaLin.Imms.Client.WorkFormRevision_PDTO? WorkFormRevision { get; set; }


    /// <summary>
    /// Revision type of the workform type applied to device based task
    /// </summary>
    [JsonPropertyName("workFormRevisionType")]
    public string? WorkFormRevisionType { get; set; }


    /// <summary>
    /// The work form sections associated with the task, if applicable
    /// </summary>
    [JsonPropertyName("workFormSections")]
    public IList<LordaLin.Imms.Client.WorkFormSection_PDTO>? WorkFormSections { get; set; }
}

public partial class DeviceBasedTaskFilters_PIDTO : PublishPaging_PIDTO{
    public DeviceBasedTaskFilters_PIDTO() {
    }

    /// <summary>
    /// Timestamp to filter by - return tasks created after this timestamp
    /// </summary>
    [JsonPropertyName("createdAfter")]
    public long? CreatedAfter { get; set; }


    /// <summary>
    /// The IDs of the specific tasks to return
    /// </summary>
    [JsonPropertyName("taskIds")]
    public ICollection<long>? TaskIds { get; set; }


    /// <summary>
    /// The template types of the tasks to return
    /// </summary>
    [JsonPropertyName("taskTemplateTypes")]
    public ICollection<long>? TaskTemplateTypes { get; set; }


    /// <summary>
    /// Type of task to filter by
    /// </summary>
    [JsonPropertyName("taskType")]
    public string? TaskType { get; set; }


    /// <summary>
    /// Timestamp to filter by - return tasks updated after this timestamp
    /// </summary>
    [JsonPropertyName("updatedAfter")]
    public long? UpdatedAfter { get; set; }
}

public partial class DeviceBasedTaskList_PDTO{
    public DeviceBasedTaskList_PDTO() {
    }

    /// <summary>
    /// The tasks returned for the given request
    /// </summary>
    [JsonPropertyName("tasks")]
    public IList<LordaLin.Imms.Client.DeviceBasedTask_PDTO>? Tasks { get; set; }
}

public partial class DeviceBulkImport_DTO : BulkImport_DTO{
    public DeviceBulkImport_DTO() {
        ClassCode = "ab592bbcf42ef9e165f7b79c165b9a02";
    }

    /// <summary>
    /// Contracts
    /// </summary>
    [JsonPropertyName("contracts")]
    public ICollection<LordaLin.Imms.Client.Contract_DTO>? Contracts { get; set; }


    /// <summary>
    /// The default state applied to the new device at it's creation.
    /// </summary>
    [JsonPropertyName("defaultState")]
    public LordaLin.Imms.Client.DeviceState_DTO? DefaultState { get; set; }


    /// <summary>
    /// The default state type applied to the new device at it's creation.
    /// </summary>
    [JsonPropertyName("defaultStateType")]
    public LordaLin.Imms.Client.DefaultStateType? DefaultStateType { get; set; }


    /// <summary>
    /// Location - required only for single assemblies
    /// </summary>
    [JsonPropertyName("location")]
    public LordaLin.Imms.Client.Location_DTO? Location { get; set; }


    /// <summary>
    /// Marked for Purge
    /// </summary>
    [JsonPropertyName("markedForPurge")]
    public bool MarkedForPurge { get; set; }


    /// <summary>
    /// The system to add the new set to (null if single equipment).
    /// </summary>
    [JsonPropertyName("topSystem")]
    public LordaLin.Imms.Client.Device_DTO? TopSystem { get; set; }


    /// <summary>
    /// The type of devices to build
    /// </summary>
    [JsonPropertyName("type")]
    public LordaLin.Imms.Client.DeviceBulkImportType? Type { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceBulkImport_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
public partial class DeviceBulkTransitionJob_DTO : JobState_DTO{
    public DeviceBulkTransitionJob_DTO() {
        ClassCode = "51322d55bb19580d2c89c38d2af73a4c";
    }

    /// <summary>
    /// The comment to add to the new state being created
    /// </summary>
    [JsonPropertyName("comment")]
    public string? Comment { get; set; }


    /// <summary>
    /// The IDs of the device to set to the target state (comma separated in case query size is  > 2000)
    /// </summary>
    [JsonPropertyName("deviceIds")]
    public string? DeviceIds { get; set; }


    /// <summary>
    /// When will this new state be effective
    /// </summary>
    [JsonPropertyName("effectiveTime")]
    public System.DateTime? EffectiveTime { get; set; }


    /// <summary>
    /// Whether to force dependency transition enforcement.
    /// </summary>
    [JsonPropertyName("enforceDependencyTransition")]
    public bool EnforceDependencyTransition { get; set; }


    /// <summary>
    /// The state to set each device to.
    /// </summary>
    [JsonPropertyName("targetState")]
    public LordaLin.Imms.Client.DeviceState_DTO? TargetState { get; set; }


    /// <summary>
    /// Whether this is a request to undo this state transition on each device
    /// </summary>
    [JsonPropertyName("undo")]
    public bool Undo { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceBulkTransitionJob_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
/// <summary>
/// Job-state object for device-specific compliance refresh used after drag
/// and drop or duplication actions.
/// </summary>
public partial class DeviceComplianceJob_DTO : JobState_DTO{
    public DeviceComplianceJob_DTO() {
        ClassCode = "b67cba7010919ef8c16acfaffaee4595";
    }

    /// <summary>
    /// The device who's compliance is calculated
    /// </summary>
    [JsonPropertyName("device")]
    public LordaLin.Imms.Client.Device_DTO? Device { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceComplianceJob_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
///<summary>
/// Data Transfer Object for projecting a {#link DeviceCompositionCompliance} database object
///</summary>
public partial class DeviceCompositionCompliance_DTO : EntityWithId_DTO {
    public DeviceCompositionCompliance_DTO() {
        ClassCode = "3b667e2fe1c57f29626b5af46c4b14d4";
    }

    /// <summary>
    /// Compliance status
    /// </summary>
    [JsonPropertyName("compliance")]
    public LordaLin.Imms.Client.Compliance_DTO? Compliance { get; set; }


    /// <summary>
    /// Device with non-compliance
    /// </summary>
    [JsonPropertyName("device")]
    public LordaLin.Imms.Client.Device_DTO? Device { get; set; }


    /// <summary>
    /// The reason the compliance object was added
    /// </summary>
    [JsonPropertyName("type")]
    public LordaLin.Imms.Client.CompositionComplianceType? Type { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceCompositionCompliance_DTO {
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
}
///<summary>
/// This projects a DeviceContract database object.
///
/// This database object maps a device to a contract. They serve as
/// a mapping object for device classifications.
///</summary>
public partial class DeviceContract_DTO : IClassCode {
    public DeviceContract_DTO() {
        ClassCode = "d7e558e5189aa1493cdd758fce625447";
    }

    /// <summary>
    /// Contract that applies to device. The device cannot guarantee it is under warranty, just that it's been related to the contract at some point in its history
    /// </summary>
    [JsonPropertyName("contract")]
    public LordaLin.Imms.Client.Contract_DTO? Contract { get; set; }


    /// <summary>
    /// The device under warranty
    /// </summary>
    [JsonPropertyName("device")]
    public LordaLin.Imms.Client.Device_DTO? Device { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceContract_DTO {
    [JsonPropertyName("classCode")]
    public virtual string? ClassCode { get; set; }
}
public partial class DeviceContractMap_MDTO : IModelId, IClassCode, IHasId {
    public DeviceContractMap_MDTO() {
        ClassCode = "69a26368958db9ba25d3ef2c2b8000188c18d0b5";
    }

    /// <summary>
    /// Device contract IDs (warranty)
    /// </summary>
    [JsonPropertyName("contractIds")]
    public ICollection<long>? ContractIds { get; set; }


    [JsonPropertyName("deviceId")]
    public long DeviceId { get; set; }


    [JsonPropertyName("id")]
    public long Id { get; set; }


    /// <summary>
    /// Indicates if the only device contract IDs being returned are any found to be for reference only
    /// </summary>
    [JsonPropertyName("referenceOnly")]
    public bool ReferenceOnly { get; set; }
}

///<remarks>
/// This file is generated from Java models. Do not edit!
///</remarks>
public partial class DeviceContractMap_MDTO {
    [JsonPropertyName("classCode")]
    public virtual string? ClassCode { get; set; }
}
public partial class DeviceCreate : DeviceEdit{
    public DeviceCreate() {
    }
}

/// <summary>
/// Device create request
/// </summary>
public partial class DeviceCreate_PIDTO{
    public DeviceCreate_PIDTO() {
    }

    /// <summary>
    /// The contractId(s) to apply to the device on creation, if any
    /// </summary>
    [JsonPropertyName("contractIds")]
    public IList<long>? ContractIds { get; set; }


    /// <summary>
    /// The criticality for the new device
    /// </summary>
    [JsonPropertyName("criticality")]
    public string? Criticality { get; set; }


    /// <summary>
    /// Optionally specify custom fields to save along with the new device
    /// </summary>
    [JsonPropertyName("customFields")]
    public IDictionary<string, ICollection<string>>? CustomFields { get; set; }


    /// <summary>
    /// The description for the new device
    /// </summary>
    [JsonPropertyName("description")]
    public string? Description { get; set; }


    /// <summary>
    /// The display name for the new device and its eventual state/update tracking records
    /// </summary>
    [JsonPropertyName("displayName")]
    public string? DisplayName { get; set; }


    /// <summary>
    /// A locationID to associate with the device on creation
    /// </summary>
    [JsonPropertyName("locationId")]
    public long? LocationId { get; set; }


    /// <summary>
    /// Name of the new device to use for certain lists
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }


    /// <summary>
    /// An optional parent device ID - this ID is not available on the IMMS database, but instead is tracked by the web host so users can
    /// eventually track completeness and compliance of a device-system as they go
    /// </summary>
    [JsonPropertyName("parentId")]
    public long? ParentId { get; set; }


    /// <summary>
    /// A typeID for the newly created device - this ID (if not null) is added to the corresponding entity pool by the web host
    /// to track a collection of devices that a user might wish to track device-type completeness later
    /// </summary>
    [JsonPropertyName("typeId")]
    public long? TypeId { get; set; }


    /// <summary>
    /// The user-friendly tag for the device; if not specified in the request, this field is set to the UUID of the newly created device entity
    /// </summary>
    [JsonPropertyName("uuid")]
    public string? Uuid { get; set; }
}

/// <summary>
/// Device custom field filter request
/// </summary>
public partial class DeviceCustomFieldFilters_PIDTO{
    public DeviceCustomFieldFilters_PIDTO() {
    }

    /// <summary>
    /// The IDs of the contracts to return fields for
    /// </summary>
    [JsonPropertyName("contractIds")]
    public ICollection<long>? ContractIds { get; set; }


    /// <summary>
    /// The IDs of the device types to return fields for
    /// </summary>
    [JsonPropertyName("deviceTypeIds")]
    public ICollection<long>? DeviceTypeIds { get; set; }
}

/// <summary>
/// A list of custom device attribute inforamtin for the specified device
/// </summary>
public partial class DeviceCustomFields_PDTO{
    public DeviceCustomFields_PDTO() {
    }

    /// <summary>
    /// A collection of basic fields that can be set on the device
    /// </summary>
    [JsonPropertyName("customFields")]
    public IList<LordaLin.Imms.Client.EavAttribute_PDTO>? CustomFields { get; set; }
}

public partial class DeviceCustomFieldUpdate_PIDTO{
    public DeviceCustomFieldUpdate_PIDTO() {
    }

    /// <summary>
    /// The comment to add to the new state being created
    /// </summary>
    [JsonPropertyName("comment")]
    public string? Comment { get; set; }


    /// <summary>
    /// Optionally set custom device attribute values when using Bulk Update with a list of tags
    /// </summary>
    [JsonPropertyName("customFields")]
    public IDictionary<long, IDictionary<string, ICollection<string>>>? CustomFields { get; set; }


    /// <summary>
    /// The effective time for the update - only required for devices that are not already in this state
    /// </summary>
    [JsonPropertyName("effectiveTime")]
    public long? EffectiveTime { get; set; }
}
