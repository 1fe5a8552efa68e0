/*
 * Defines the abstract request shapes for editing an entity. EntityEditAction carries the entity
 * of type T, its id, parent id, container and entity id arrays, an action id and a
 * skip-dependencies flag. EntityEavEditAction adds typed lists of attribute values plus lists
 * under deletedValues and deletedFileValues. The generic parameters let a derived action narrow
 * each value list to its own EAV subclass while the JSON names stay fixed.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

/// <summary>
/// Each EAV parameter is bound to its own base DTO, so a derived action can swap the subclass for
/// one value kind without touching the others.
/// </summary>
public abstract class EntityEavEditAction<E, STRING_EAV, LONG_EAV, DOUBLE_EAV, CHOICE_EAV, DATETIME_EAV, FILE_EAV> : EntityEditAction<E>
    where E : IModelId
    where STRING_EAV : EavString_DTO
    where LONG_EAV : EavLong_DTO
    where DOUBLE_EAV : EavDouble_DTO
    where CHOICE_EAV : EavChoiceValue_DTO
    where DATETIME_EAV : EavDatetime_DTO
    where FILE_EAV : EavFile_DTO
{
    [JsonPropertyName("choiceValues")]
    public virtual IList<CHOICE_EAV>? ChoiceValues { get; set; }

    [JsonPropertyName("datetimeValues")]
    public virtual IList<DATETIME_EAV>? DatetimeValues { get; set; }

    /// <summary>
    /// File values listed for deletion get their own typed list, separate from DeletedValues.
    /// </summary>
    [JsonPropertyName("deletedFileValues")]
    public virtual IList<FILE_EAV>? DeletedFileValues { get; set; }

    /// <summary>
    /// Typed by the base EavValue_DTO, so values of any kind can be listed here together.
    /// </summary>
    [JsonPropertyName("deletedValues")]
    public virtual IList<EavValue_DTO>? DeletedValues { get; set; }

    [JsonPropertyName("doubleValues")]
    public virtual IList<DOUBLE_EAV>? DoubleValues { get; set; }

    [JsonPropertyName("fileValues")]
    public virtual IList<FILE_EAV>? FileValues { get; set; }

    [JsonPropertyName("longValues")]
    public virtual IList<LONG_EAV>? LongValues { get; set; }

    [JsonPropertyName("stringValues")]
    public virtual IList<STRING_EAV>? StringValues { get; set; }
}

public abstract class EntityEditAction<T> : MobileAction<T>, IEntityIdentity, IHasUUIDAction
    where T : IModelId
{
    [JsonPropertyName("actionId")]
    public virtual string? ActionId { get; set; }

    /// <summary>
    /// Ids are typed as object, so the JSON may carry numbers or strings here.
    /// </summary>
    [JsonPropertyName("containersId")]
    public virtual object[]? ContainersId { get; set; }

    [JsonPropertyName("entitiesId")]
    public virtual object[]? EntitiesId { get; set; }

    [JsonPropertyName("entity")]
    public virtual T? Entity { get; set; }

    [JsonPropertyName("id")]
    public virtual object? Id { get; set; }

    [JsonPropertyName("metadataLastModified")]
    public virtual ISet<string>? MetadataLastModified { get; set; }

    [JsonPropertyName("parentId")]
    public virtual object? ParentId { get; set; }

    /// <summary>
    /// Plain bool, so it is false when the JSON omits it.
    /// </summary>
    [JsonPropertyName("skipDependencies")]
    public virtual bool SkipDependencies { get; set; }
}
