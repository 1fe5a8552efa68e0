/*
 * Declares further client enumerations for budgets, composition compliance, contacts, contract
 * sections and statuses, criticality and date formats. Each member is mapped by an EnumMember
 * attribute to its serialized text and has an explicit number from 0. Each type's default is its 0
 * member: for ContactState and DatePatternFormat that is an explicit NotSet or None, while
 * elsewhere it is a real choice such as Useful or Draft.
 */
using System.Collections.Generic;

namespace LordaLin.Imms.Client;

/// <summary>
/// Choice of asset lifetime type to use when creating budget lines by lifetime.
/// </summary>
public enum BudgetAssetLifetimeType
{
    /// <summary>
    /// An unassigned value of this type is Useful, since Useful is 0.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "Useful")]
    Useful = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "Service")]
    Service = 1,
}

/// <summary>
/// Mechanism by which the budget is calculated.
/// </summary>
public enum BudgetCalculationType
{
    /// <summary>
    /// IndividualAssetLifetime is 0 and the default; the text equals the Pascal case member name.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "IndividualAssetLifetime")]
    IndividualAssetLifetime = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "AverageAssetsLifetime")]
    AverageAssetsLifetime = 1,
}

/// <summary>
/// Budget lifecycle status.
/// </summary>
public enum BudgetStatus
{
    /// <summary>
    /// An unassigned status is Draft, and Archived has the highest number, 3.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "Draft")]
    Draft = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "Completed")]
    Completed = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "Cancelled")]
    Cancelled = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "Archived")]
    Archived = 3,
}

/// <summary>
/// Nature of the budget lines.
/// </summary>
public enum BudgetType
{
    /// <summary>
    /// Install is 0 and the default budget type.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "Install")]
    Install = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "Maintenance")]
    Maintenance = 1,
}

/// <summary>
/// Available options that can determine how a composition is deemed compliant or
/// not, in terms of its nested structure, naming and/or condition.
/// </summary>
public enum CompositionComplianceType
{
    /// <summary>
    /// The ten causes are plain consecutive numbers 0 to 9, not bit flags, so OR-ing them does not
    /// combine causes. For example, MissingChildren 1 | ChildrenNameMismatch 2 gives 3, which is
    /// NameMismatch.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "INCOMPATIBLE_CHILDREN")]
    IncompatibleChildren = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "MISSING_CHILDREN")]
    MissingChildren = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "CHILDREN_NAME_MISMATCH")]
    ChildrenNameMismatch = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "NAME_MISMATCH")]
    NameMismatch = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "CHILDREN_CONDITION_MISMATCH")]
    ChildrenConditionMismatch = 4,
    [global::System.Runtime.Serialization.EnumMember(Value = "CONDITION_MISMATCH")]
    ConditionMismatch = 5,
    [global::System.Runtime.Serialization.EnumMember(Value = "INCOMPATIBLE_LINK")]
    IncompatibleLink = 6,
    [global::System.Runtime.Serialization.EnumMember(Value = "INCOMPATIBLE_PEER")]
    IncompatiblePeer = 7,
    [global::System.Runtime.Serialization.EnumMember(Value = "LINK_FOLLOW_FAULT")]
    LinkFollowFault = 8,
    [global::System.Runtime.Serialization.EnumMember(Value = "MISSING_LINKS")]
    MissingLinks = 9,
}

/// <summary>
/// The current state of the contact.
/// </summary>
public enum ContactState
{
    /// <summary>
    /// NotSet is 0, so a contact whose state was never assigned reads as NotSet; Invalid is the
    /// highest value, at 5.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "NotSet")]
    NotSet = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "Verified")]
    Verified = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "NotVerified")]
    NotVerified = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "ChallengeSent")]
    ChallengeSent = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "OptedOut")]
    OptedOut = 4,
    [global::System.Runtime.Serialization.EnumMember(Value = "Invalid")]
    Invalid = 5,
}

/// <summary>
/// The type of contact.
/// </summary>
public enum ContactType
{
    /// <summary>
    /// Email is 0 and the default contact type.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "Email")]
    Email = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "Mobile")]
    Mobile = 1,
}

/// <summary>
/// The list of authoring entities within a contract specification.
/// </summary>
public enum ContractSection
{
    /// <summary>
    /// The fifteen sections are numbered 0 to 14 in listed order, with GeneralProperties as the
    /// default; their text is upper snake case.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "GENERAL_PROPERTIES")]
    GeneralProperties = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "WORKFLOWS")]
    Workflows = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "CONTRACT_DEFAULT_ASSIGNEE")]
    ContractDefaultAssignee = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "WORK_CALENDAR")]
    WorkCalendar = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "PRIORITIES")]
    Priorities = 4,
    [global::System.Runtime.Serialization.EnumMember(Value = "SERVICE_TERMS")]
    ServiceTerms = 5,
    [global::System.Runtime.Serialization.EnumMember(Value = "NATIVE_FORM_TEMPLATE")]
    NativeFormTemplate = 6,
    [global::System.Runtime.Serialization.EnumMember(Value = "CONTRACT_PRINTOUT_TEMPLATE")]
    ContractPrintoutTemplate = 7,
    [global::System.Runtime.Serialization.EnumMember(Value = "USER_ROLES")]
    UserRoles = 8,
    [global::System.Runtime.Serialization.EnumMember(Value = "CONTRACT_ROLES")]
    ContractRoles = 9,
    [global::System.Runtime.Serialization.EnumMember(Value = "WORK_FORMS")]
    WorkForms = 10,
    [global::System.Runtime.Serialization.EnumMember(Value = "SR_CUSTOM_FIELDS")]
    SrCustomFields = 11,
    [global::System.Runtime.Serialization.EnumMember(Value = "DEVICE_CUSTOM_FIELDS")]
    DeviceCustomFields = 12,
    [global::System.Runtime.Serialization.EnumMember(Value = "SR_TEMPLATE")]
    SrTemplate = 13,
    [global::System.Runtime.Serialization.EnumMember(Value = "PAST_DUE_SETTINGS")]
    PastDueSettings = 14,
}

/// <summary>
/// This enumerated value defines the status of a contract specification.
/// </summary>
public enum ContractStatus
{
    /// <summary>
    /// There are only two states; Draft is 0 and the default.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "Draft")]
    Draft = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "Active")]
    Active = 1,
}

/// <summary>
/// The enumerated values for surfaced item criticality.
/// </summary>
public enum Criticality
{
    /// <summary>
    /// Numbers rise as criticality falls, from Critical 0 to Info 4, so an ascending numeric sort
    /// puts Critical first and an unassigned value is Critical.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "Critical")]
    Critical = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "High")]
    High = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "Medium")]
    Medium = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "Low")]
    Low = 3,
    [global::System.Runtime.Serialization.EnumMember(Value = "Info")]
    Info = 4,
}

/// <summary>
/// List of available patterns for the UI to format the date presentation.
/// </summary>
public enum DatePatternFormat
{
    /// <summary>
    /// None is 0 and the default; the other three give the order of the day, month and year parts,
    /// so YearMonthDay 3 puts the year first.
    /// </summary>
    [global::System.Runtime.Serialization.EnumMember(Value = "NONE")]
    None = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "MONTH_DAY_YEAR")]
    MonthDayYear = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "DAY_MONTH_YEAR")]
    DayMonthYear = 2,
    [global::System.Runtime.Serialization.EnumMember(Value = "YEAR_MONTH_DAY")]
    YearMonthDay = 3,
}
