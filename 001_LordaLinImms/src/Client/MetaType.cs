/*
 * Defines enums for EAV condition criteria and attribute data types, each member mapped by
 * EnumMember to the string used when it is serialized.
 */
using System.Runtime.Serialization;
namespace LordaLin.Imms.Client;

    public enum EavConditionCriteria
    {
        [EnumMember(Value = "IS_NULL")] IsNull,
        [EnumMember(Value = "NOT_NULL")] NotNull,
        [EnumMember(Value = "EQUALS")] Equals,
        [EnumMember(Value = "NOT_EQUALS")] NotEquals
    }

    /// <summary>
    /// Wire names match the member names except URL, which differs in case from Url, so renaming a
    /// member leaves its serialized string unchanged.
    /// </summary>
    public enum EavDatatype
    {
        [EnumMember(Value = "Choice")] Choice,
        [EnumMember(Value = "Boolean")] Boolean,
        [EnumMember(Value = "Long")] Long,
        [EnumMember(Value = "Datetime")] Datetime,
        [EnumMember(Value = "Date")] Date,
        [EnumMember(Value = "Double")] Double,
        [EnumMember(Value = "String")] String,
        [EnumMember(Value = "File")] File,
        [EnumMember(Value = "Phone")] Phone,
        [EnumMember(Value = "URL")] Url,
        [EnumMember(Value = "Email")] Email,
        [EnumMember(Value = "Signature")] Signature,
        /// <summary>
        /// Counter is 12 as the thirteenth member; Text, declared right after it, gets 13, so
        /// inserting a new type above here would shift every later number.
        /// </summary>
        [EnumMember(Value = "Counter")] Counter,
        // Types of other server versions that the code still names; added last so stored numbers stay.
        [EnumMember(Value = "Text")] Text,
        [EnumMember(Value = "Decimal")] Decimal,
        [EnumMember(Value = "Money")] Money,
        [EnumMember(Value = "Time")] Time,
        [EnumMember(Value = "Geometry")] Geometry,
        [EnumMember(Value = "Location")] Location,
        [EnumMember(Value = "ServiceTask")] ServiceTask,
        [EnumMember(Value = "RichTextHtml")] RichTextHtml,
        [EnumMember(Value = "MapAddress")] MapAddress,
        [EnumMember(Value = "MapAddressList")] MapAddressList
    }
