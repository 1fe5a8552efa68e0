/*
 * Declares client enumerations for device state defaults, deployment, bulk import, device class,
 * file updates, compliance, logical state, completion, state dependencies and drawing file types.
 * Each member has an EnumMember attribute giving the text that serializers honoring it write and
 * read, and an explicit number starting at 0, which is the default value.
 */
namespace LordaLin.Imms.Client;

public enum DefaultStateType
{
    /// <summary>
    /// StateMachineDefault is 0 and the default; the text is the Pascal case member name.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "StateMachineDefault")]
    StateMachineDefault = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "Specified")]
    Specified = 1,
}

/// <summary>
/// The enumerated values for deployment category.
/// </summary>
public enum DeploymentCategory
{
    /// <summary>
    /// Normal is 0 and so the value of an unassigned category; both replacement kinds sit between
    /// it and History 3.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "NORMAL")]
    Normal = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "REPLACEMENT_FAILURE")]
    ReplacementFailure = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "REPLACEMENT_LIFECYCLE")]
    ReplacementLifecycle = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "HISTORY")]
    History = 3,
}

/// <summary>
/// The valid import types.
/// </summary>
public enum DeviceBulkImportType
{
    /// <summary>
    /// The five import types are numbered 0 to 4; Device is the default.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "DEVICE")]
    Device = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "LINK")]
    Link = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "LOCATION")]
    Location = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "WAREHOUSE")]
    Warehouse = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "TRANSITION")]
    Transition = 4,
}

/// <summary>
/// The logical class of a device.
/// </summary>
public enum DeviceClass
{
    /// <summary>
    /// System is 0 and the default class; the text equals the member name, as with LinkPoint and
    /// ConnectionPoint.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "System")]
    System = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "Device")]
    Device = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "Component")]
    Component = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "Link")]
    Link = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "LinkPoint")]
    LinkPoint = 4,
    [global::System.Runtime.Serialization.EnumMember(Value = "ConnectionPoint")]
    ConnectionPoint = 5,
}

/// <summary>
/// The enumerated values for the type of file data update.
/// </summary>
public enum DeviceFileUpdateType
{
    /// <summary>
    /// Append is 0 and the default update type; Replace is 1 and Skip is 2.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "APPEND")]
    Append = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "REPLACE")]
    Replace = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "SKIP")]
    Skip = 2,
}

/// <summary>
/// Available options that can define how a device is considered out of compliance
/// in terms of attribute or field formulas usage.
/// </summary>
public enum DeviceIncomplianceType
{
    /// <summary>
    /// The two causes are 0 and 1, with no Flags attribute, so OR-ing them gives 1, the same as
    /// FieldFormulaError alone.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "BOUND_ATTRIBUTES_MISMATCH")]
    BoundAttributesMismatch = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "FIELD_FORMULA_ERROR")]
    FieldFormulaError = 1,
}

/// <summary>
/// The logical state of a device.
/// </summary>
public enum DeviceLogicalStateType
{
    /// <summary>
    /// Twelve values run from 0 to 11, with the RESTRICT_CHANGE entries at 6 to 11. They are plain
    /// consecutive numbers without a Flags attribute, so OR-ing them does not combine them:
    /// RestrictChangeType 7 | RestrictChangeLocation 8 gives 15, which names no member.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "CONSIDER_INSTALLED")]
    ConsiderInstalled = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "REQUIRES_ASSET_INSTALLED")]
    RequiresAssetInstalled = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "DEVICE_ALLOW_RELEASE_DATE")]
    DeviceAllowReleaseDate = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "DEVICE_REQUIRE_RELEASE_DATE")]
    DeviceRequireReleaseDate = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "INSTANTIATE_ASSEMBLY")]
    InstantiateAssembly = 4,
    [global::System.Runtime.Serialization.EnumMember(Value = "CONSIDER_DISABLED")]
    ConsiderDisabled = 5,
    [global::System.Runtime.Serialization.EnumMember(Value = "RESTRICT_CHANGE_IDENTIFICATION")]
    RestrictChangeIdentification = 6,
    [global::System.Runtime.Serialization.EnumMember(Value = "RESTRICT_CHANGE_TYPE")]
    RestrictChangeType = 7,
    [global::System.Runtime.Serialization.EnumMember(Value = "RESTRICT_CHANGE_LOCATION")]
    RestrictChangeLocation = 8,
    [global::System.Runtime.Serialization.EnumMember(Value = "RESTRICT_CHANGE_PARENT")]
    RestrictChangeParent = 9,
    [global::System.Runtime.Serialization.EnumMember(Value = "RESTRICT_CHANGE_CHILDREN")]
    RestrictChangeChildren = 10,
    [global::System.Runtime.Serialization.EnumMember(Value = "RESTRICT_CHANGE_LINKAGE")]
    RestrictChangeLinkage = 11,
}

/// <summary>
/// The current state of completion of a device.
/// </summary>
public enum DeviceStateCompletion
{
    /// <summary>
    /// Undefined is 0 and the default; the three OnTime values are 3 to 5.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "Undefined")]
    Undefined = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "NotPlanned")]
    NotPlanned = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "Late")]
    Late = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "OnTime")]
    OnTime = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "OnTimePending")]
    OnTimePending = 4,
    [global::System.Runtime.Serialization.EnumMember(Value = "OnTimeAtRisk")]
    OnTimeAtRisk = 5,
}

/// <summary>
/// The enumerated values for the kind of relationship between a device-state and
/// another device-state being considered a dependency.
/// </summary>
public enum DeviceStateDependencyType
{
    /// <summary>
    /// Component is 0, followed by incoming and outgoing pairs: connections at 1 and 2,
    /// terminations at 3 and 4. The incoming member of each pair is always the odd number.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "COMPONENT")]
    Component = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "INCOMING_CONNECTION")]
    IncomingConnection = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "OUTGOING_CONNECTION")]
    OutgoingConnection = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "INCOMING_TERMINATION")]
    IncomingTermination = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "OUTGOING_TERMINATION")]
    OutgoingTermination = 4,
}

/// <summary>
/// The enumerated values for the types of drawings.
/// </summary>
public enum DrawingFileType
{
    /// <summary>
    /// Dwfx is 0 and the default drawing type; the text is the member name in upper case.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "DWFX")]
    Dwfx = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "SPLNX")]
    Splnx = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "ACC")]
    Acc = 2,
}
