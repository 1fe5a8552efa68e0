/*
 * Declares server-facing enums, most of which map each member to a wire string through EnumMember;
 * HttpLogLevel carries no such values.
 */
using System.Runtime.Serialization;
namespace LordaLin.Imms.Client;

    /// <summary>
    /// PRIMARY and REPLICA are the only wire values; Primary is 0 and Replica is 1.
    /// </summary>
    public enum EntityUpdateRelationship
    {
        [EnumMember(Value = "PRIMARY")] Primary,
        [EnumMember(Value = "REPLICA")] Replica
    }

    public enum EntityUpdateType
    {
        [EnumMember(Value = "Bulk")] Bulk,
        [EnumMember(Value = "AutoProcessor")] AutoProcessor
    }

    /// <summary>
    /// Wire names are upper case with underscores; DEFAULT_OPENIDCONNECT maps to the member
    /// DefaultOpenidconnect.
    /// </summary>
    public enum ExternalUserSystem
    {
        [EnumMember(Value = "DEFAULT_OPENIDCONNECT")] DefaultOpenidconnect,
        [EnumMember(Value = "OKTA")] Okta,
        [EnumMember(Value = "KEYCLOAK")] Keycloak
    }

    /// <summary>
    /// The members Can and Is serialize as the short strings CAN and IS.
    /// </summary>
    public enum FailedAuthenticationUserRequest
    {
        [EnumMember(Value = "CAN")] Can,
        [EnumMember(Value = "IS")] Is
    }

    /// <summary>
    /// Inherited and StateBased are the only behaviors that defer to another level instead of
    /// fixing the field's state itself; StateBased takes the behavior set for the entity's state.
    /// </summary>
    public enum FieldBehavior
    {
        [EnumMember(Value = "OPTIONAL")] Optional,
        [EnumMember(Value = "REQUIRED")] Required,
        [EnumMember(Value = "READ_ONLY")] ReadOnly,
        [EnumMember(Value = "HIDDEN")] Hidden,
        [EnumMember(Value = "INHERITED")] Inherited,
        [EnumMember(Value = "STATE_BASED")] StateBased
    }

    /// <summary>
    /// The wire strings here equal the member names: Decimal, Currency and Other.
    /// </summary>
    public enum FloatFormat
    {
        [EnumMember(Value = "Decimal")] Decimal,
        [EnumMember(Value = "Currency")] Currency,
        [EnumMember(Value = "Other")] Other
    }

    /// <summary>
    /// Undefined is declared first, so it is 0, the value a default GeolocationType holds.
    /// </summary>
    public enum GeolocationType
    {
        [EnumMember(Value = "UNDEFINED")] Undefined,
        [EnumMember(Value = "NO_EXACT_COORDINATES")] NoExactCoordinates,
        [EnumMember(Value = "EXACT_COORDINATES")] ExactCoordinates,
        [EnumMember(Value = "INHERITED_COORDINATES")] InheritedCoordinates
    }

    /// <summary>
    /// Without EnumMember values, the levels run from None as 0 to BodyContent as 4 in declaration
    /// order, so numeric comparisons follow that order.
    /// </summary>
    public enum HttpLogLevel
    {
        None,
        Basic,
        Headers,
        BodyHeaders,
        BodyContent
    }

    /// <summary>
    /// SR and WT keep upper-case wire strings while the members are Sr and Wt; every other member
    /// serializes under its own name.
    /// </summary>
    public enum ImmsEntity
    {
        [EnumMember(Value = "SR")] Sr,
        [EnumMember(Value = "WT")] Wt,
        [EnumMember(Value = "Device")] Device,
        [EnumMember(Value = "Location")] Location,
        [EnumMember(Value = "Invoice")] Invoice,
        [EnumMember(Value = "Asset")] Asset,
        [EnumMember(Value = "BillOfMaterialItem")] BillOfMaterialItem,
        [EnumMember(Value = "ServiceBudget")] ServiceBudget,
        [EnumMember(Value = "DeviceTask")] DeviceTask
    }
