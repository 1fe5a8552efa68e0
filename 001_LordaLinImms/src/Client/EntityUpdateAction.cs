/*
 * Abstract edit action that carries an EntityUpdate_DTO subtype alongside the same typed
 * attribute-value lists and JSON names as EntityEavEditAction. It derives from EntityEditAction
 * directly rather than from EntityEavEditAction, so it declares those lists itself, and
 * EntityTransitAction builds on it.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

/// <summary>
/// EU lets a derived action send EntityUpdateWithState_DTO or another EntityUpdate_DTO subtype
/// under "entityUpdate".
/// </summary>
public abstract class EntityUpdateAction<E, STRING_EAV, LONG_EAV, DOUBLE_EAV, CHOICE_EAV, DATETIME_EAV, FILE_EAV, EU> : EntityEditAction<E>
    where E : IModelId
    where STRING_EAV : EavString_DTO
    where LONG_EAV : EavLong_DTO
    where DOUBLE_EAV : EavDouble_DTO
    where CHOICE_EAV : EavChoiceValue_DTO
    where DATETIME_EAV : EavDatetime_DTO
    where FILE_EAV : EavFile_DTO
    where EU : EntityUpdate_DTO
{
    [JsonPropertyName("choiceValues")]
    public virtual IList<CHOICE_EAV>? ChoiceValues { get; set; }

    [JsonPropertyName("datetimeValues")]
    public virtual IList<DATETIME_EAV>? DatetimeValues { get; set; }

    [JsonPropertyName("deletedFileValues")]
    public virtual IList<FILE_EAV>? DeletedFileValues { get; set; }

    /// <summary>
    /// Typed by the base EavValue_DTO, so deletions of every value kind share this one list;
    /// DeletedFileValues holds the file values.
    /// </summary>
    [JsonPropertyName("deletedValues")]
    public virtual IList<EavValue_DTO>? DeletedValues { get; set; }

    [JsonPropertyName("doubleValues")]
    public virtual IList<DOUBLE_EAV>? DoubleValues { get; set; }

    [JsonPropertyName("entityUpdate")]
    public virtual EU? EntityUpdate { get; set; }

    [JsonPropertyName("fileValues")]
    public virtual IList<FILE_EAV>? FileValues { get; set; }

    [JsonPropertyName("longValues")]
    public virtual IList<LONG_EAV>? LongValues { get; set; }

    [JsonPropertyName("stringValues")]
    public virtual IList<STRING_EAV>? StringValues { get; set; }
}
