/*
 * Defines client enumerations whose values travel as text. Each member has an EnumMember attribute
 * holding the string that serializers honoring it, such as DataContractSerializer, write and
 * accept in place of the member name. Each member also has an explicit number starting at 0, so
 * default(T) is always the first listed member, and casts or numeric storage use these numbers,
 * not the text. The text style differs between enums, upper snake case in some and Pascal case in
 * others, so each value must be matched exactly as its attribute writes it.
 */
namespace LordaLin.Imms.Client;

/// <summary>
/// Account reactivation policy.
/// </summary>
public enum AccountReactivationPolicy
{
    /// <summary>
    /// Because Reactivate is member 0, it is the value an unassigned field of this type holds.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "REACTIVATE")]
    Reactivate = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "REQUEST_REACTIVATION")]
    RequestReactivation = 1,
}

/// <summary>
/// Category nature.
/// </summary>
public enum ActivityCategoryType
{
    /// <summary>
    /// Labor is 0 and therefore the default category; the wire text is the upper-case name.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "LABOR")]
    Labor = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "TRAVEL")]
    Travel = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "DELAY")]
    Delay = 2,
}

public enum ActivityIntegrationResult
{
    /// <summary>
    /// Success is 0, so an unset result reads as Success rather than Error.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "SUCCESS")]
    Success = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "ERROR")]
    Error = 1,
}

/// <summary>
/// Rule applied when following a link to load its peer device.
/// </summary>
public enum AssemblyLinkRule
{
    /// <summary>
    /// Three link-following rules are numbered 0 to 2; an unset rule is InAssembly.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "IN_ASSEMBLY")]
    InAssembly = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "OUTSIDE_ASSEMBLY")]
    OutsideAssembly = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "FOLLOW_LINK")]
    FollowLink = 2,
}

/// <summary>
/// The set of possible asset classes.
/// </summary>
public enum AssetClass
{
    /// <summary>
    /// Here the EnumMember text equals the member name in Pascal case, unlike the upper snake case
    /// enums above, so the expected text is Kit, not KIT.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "Trackable")]
    Trackable = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "Consumable")]
    Consumable = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "Hybrid")]
    Hybrid = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "Kit")]
    Kit = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "Container")]
    Container = 4,
}

/// <summary>
/// Compliance regime a condition is subject to.
/// </summary>
public enum AssetConditionCompliance
{
    /// <summary>
    /// There are two regimes; Dlm is 0 and the default, and their text is the upper-case DLM and
    /// FAR.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "DLM")]
    Dlm = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "FAR")]
    Far = 1,
}

/// <summary>
/// Service lifetime status.
/// </summary>
public enum AssetConditionServiceLifetimeStatus
{
    /// <summary>
    /// Values 0 to 3 are the Info variants and 4 to 7 the Question variants in the same colour
    /// order, so each Question value is its Info counterpart plus 4. For example, GreenInfo is 3
    /// and GreenQuestion is 7.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "RedInfo")]
    RedInfo = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "OrangeInfo")]
    OrangeInfo = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "YellowInfo")]
    YellowInfo = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "GreenInfo")]
    GreenInfo = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "RedQuestion")]
    RedQuestion = 4,
    [global::System.Runtime.Serialization.EnumMember(Value = "OrangeQuestion")]
    OrangeQuestion = 5,
    [global::System.Runtime.Serialization.EnumMember(Value = "YellowQuestion")]
    YellowQuestion = 6,
    [global::System.Runtime.Serialization.EnumMember(Value = "GreenQuestion")]
    GreenQuestion = 7,
}

/// <summary>
/// Usability state of an asset condition.
/// </summary>
public enum AssetConditionUsability
{
    /// <summary>
    /// NotSet is 2, not 0, so a field of this type that is never assigned holds Usable, not NotSet.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "Usable")]
    Usable = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "NotUsable")]
    NotUsable = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "NotSet")]
    NotSet = 2,
}

/// <summary>
/// Useful lifetime status.
/// </summary>
public enum AssetConditionUsefulLifetimeStatus
{
    /// <summary>
    /// This enum has the same names, numbers and text as AssetConditionServiceLifetimeStatus, so a
    /// cast between the two keeps the name. For example, casting OrangeQuestion (value 5) from this
    /// type gives OrangeQuestion in the other.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "RedInfo")]
    RedInfo = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "OrangeInfo")]
    OrangeInfo = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "YellowInfo")]
    YellowInfo = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "GreenInfo")]
    GreenInfo = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "RedQuestion")]
    RedQuestion = 4,
    [global::System.Runtime.Serialization.EnumMember(Value = "OrangeQuestion")]
    OrangeQuestion = 5,
    [global::System.Runtime.Serialization.EnumMember(Value = "YellowQuestion")]
    YellowQuestion = 6,
    [global::System.Runtime.Serialization.EnumMember(Value = "GreenQuestion")]
    GreenQuestion = 7,
}

/// <summary>
/// The possible confirmation statuses.
/// </summary>
public enum AssetConfirmationStatus
{
    /// <summary>
    /// Colours ascend from Red 0 to Green 3, matching the Info numbering of the lifetime statuses,
    /// but the text carries no Info or Question suffix.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "Red")]
    Red = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "Orange")]
    Orange = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "Yellow")]
    Yellow = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "Green")]
    Green = 3,
}

public enum AssetEavValueOwner
{
    /// <summary>
    /// Model is 0 and the default owner; the wire text is MODEL or ASSET.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "MODEL")]
    Model = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "ASSET")]
    Asset = 1,
}

/// <summary>
/// The possible inventory issue job entity types.
/// </summary>
public enum AssetIssueJobEntityType
{
    /// <summary>
    /// The first member's text is SR while its name is Sr; the others use Pascal case text equal to
    /// their names.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "SR")]
    Sr = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "Device")]
    Device = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "DeviceType")]
    DeviceType = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "Asset")]
    Asset = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "AssetType")]
    AssetType = 4,
    [global::System.Runtime.Serialization.EnumMember(Value = "AssetModel")]
    AssetModel = 5,
}

/// <summary>
/// The possible inventory issue job states.
/// </summary>
public enum AssetIssueJobState
{
    /// <summary>
    /// Success is 0, so an unset job state reads as Success; the numbers run up to Disabled at 9.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "Success")]
    Success = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "InProgress")]
    InProgress = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "Incomplete")]
    Incomplete = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "Aborted")]
    Aborted = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "Failure")]
    Failure = 4,
    [global::System.Runtime.Serialization.EnumMember(Value = "Parameters")]
    Parameters = 5,
    [global::System.Runtime.Serialization.EnumMember(Value = "Settings")]
    Settings = 6,
    [global::System.Runtime.Serialization.EnumMember(Value = "Configuration")]
    Configuration = 7,
    [global::System.Runtime.Serialization.EnumMember(Value = "NotExecuted")]
    NotExecuted = 8,
    [global::System.Runtime.Serialization.EnumMember(Value = "Disabled")]
    Disabled = 9,
}

/// <summary>
/// The possible inventory issue job types.
/// </summary>
public enum AssetIssueJobType
{
    /// <summary>
    /// NotDefined is 0, so an unset job type is NotDefined.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "NotDefined")]
    NotDefined = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "DailyIncremental")]
    DailyIncremental = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "ManualIncremental")]
    ManualIncremental = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "ManualRange")]
    ManualRange = 3,
}

/// <summary>
/// Disposition recorded when resolving an asset issue.
/// </summary>
public enum AssetIssueResolutionType
{
    /// <summary>
    /// Repaired is 0 and the default disposition.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "Repaired")]
    Repaired = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "Replaced")]
    Replaced = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "Exception")]
    Exception = 2,
}

/// <summary>
/// Lease status value.
/// </summary>
public enum AssetLeaseStatus
{
    /// <summary>
    /// Only the four Info colours are declared, numbered 0 to 3 as in the lifetime statuses, with
    /// no Question variants.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "RedInfo")]
    RedInfo = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "OrangeInfo")]
    OrangeInfo = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "YellowInfo")]
    YellowInfo = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "GreenInfo")]
    GreenInfo = 3,
}

/// <summary>
/// The possible asset lifetime job types.
/// </summary>
public enum AssetLifetimeJobType
{
    /// <summary>
    /// The six values form three compute and reset pairs: each even value computes and the next odd
    /// value resets the same lifetime. For example, ServiceLifetimeCompute is 2 and
    /// ServiceLifetimeReset is 3.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "UsefulLifetimeCompute")]
    UsefulLifetimeCompute = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "UsefulLifetimeReset")]
    UsefulLifetimeReset = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "ServiceLifetimeCompute")]
    ServiceLifetimeCompute = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "ServiceLifetimeReset")]
    ServiceLifetimeReset = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "LifetimeCompute")]
    LifetimeCompute = 4,
    [global::System.Runtime.Serialization.EnumMember(Value = "LifetimeReset")]
    LifetimeReset = 5,
}

/// <summary>
/// Warranty states.
/// </summary>
public enum AssetWarrantyState
{
    /// <summary>
    /// These are the same four Info colours and numbers as AssetLeaseStatus, in a separate type.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "RedInfo")]
    RedInfo = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "OrangeInfo")]
    OrangeInfo = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "YellowInfo")]
    YellowInfo = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "GreenInfo")]
    GreenInfo = 3,
}

/// <summary>
/// Well-known authentication mechanisms.
/// </summary>
public enum AuthenticationType
{
    /// <summary>
    /// Internal is 0 and so the default mechanism; the text is upper snake case, so ActiveDirectory
    /// is sent as ACTIVE_DIRECTORY.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "INTERNAL")]
    Internal = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "ACTIVE_DIRECTORY")]
    ActiveDirectory = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "FEDERATION_SERVICES")]
    FederationServices = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "REST")]
    Rest = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "PKI")]
    Pki = 4,
    [global::System.Runtime.Serialization.EnumMember(Value = "OPENID_CONNECT")]
    OpenidConnect = 5,
    [global::System.Runtime.Serialization.EnumMember(Value = "AWS_SECRETS_MANAGER")]
    AwsSecretsManager = 6,
    [global::System.Runtime.Serialization.EnumMember(Value = "JWT_TOKEN")]
    JwtToken = 7,
}

/// <summary>
/// Authoritative source of a BOM line.
/// </summary>
public enum AuthoritativeSource
{
    /// <summary>
    /// Zenvivan is sent as "ZENVIVAN".
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "DESIGN")]
    Design = 0,
    /// <summary>
    /// This member is value 1; Design, at 0, is what an unassigned source holds.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "ZENVIVAN")]
    Zenvivan = 1,
}

/// <summary>
/// Lifecycle state of a bill of material.
/// </summary>
public enum BillOfMaterialStatus
{
    /// <summary>
    /// Draft 0 through Received 8 are numbered in listed order, with each partial state just below
    /// its full one, such as PartiallyOrdered 5 before Ordered 6. Exception 9 and NotAccepted 10
    /// come after Received.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "DRAFT")]
    Draft = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "SUBMITTED")]
    Submitted = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "REQUESTED")]
    Requested = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "PARTIALLY_APPROVED")]
    PartiallyApproved = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "APPROVED")]
    Approved = 4,
    [global::System.Runtime.Serialization.EnumMember(Value = "PARTIALLY_ORDERED")]
    PartiallyOrdered = 5,
    [global::System.Runtime.Serialization.EnumMember(Value = "ORDERED")]
    Ordered = 6,
    [global::System.Runtime.Serialization.EnumMember(Value = "PARTIALLY_RECEIVED")]
    PartiallyReceived = 7,
    [global::System.Runtime.Serialization.EnumMember(Value = "RECEIVED")]
    Received = 8,
    [global::System.Runtime.Serialization.EnumMember(Value = "EXCEPTION")]
    Exception = 9,
    [global::System.Runtime.Serialization.EnumMember(Value = "NOT_ACCEPTED")]
    NotAccepted = 10,
}
