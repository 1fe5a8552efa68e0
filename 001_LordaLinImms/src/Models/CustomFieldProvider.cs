/*
 * Lists the entity types that carry custom fields and the ways a form saves into them. The
 * EnumMember attributes give each save type its serialized text, so renaming a member does not
 * change that text for serializers that honor the attribute.
 */
using System.Runtime.Serialization;
using Google.Protobuf;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;

namespace LordaLin.Imms.Models;

public enum CustomFieldEntityType
{
    NoCustomFields,
    Asset,
    Device,
    Sr,
    Location,
    WorkFormData,
}

/// <summary>
/// The serialized text is not the member name. Replace is written as APPEND_OR_REPLACE_TO, not as a
/// word derived from Replace.
/// </summary>
public enum CustomFieldFormSaveType
{
    [EnumMember(Value = "SAVE_TO")]
    Save,
    [EnumMember(Value = "APPEND_TO")]
    Append,
    [EnumMember(Value = "APPEND_OR_REPLACE_TO")]
    Replace,
}
