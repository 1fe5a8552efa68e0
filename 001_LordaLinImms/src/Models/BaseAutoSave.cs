
namespace LordaLin.Imms.Models;

/// <summary>
///     Base class for auto-saving entities that implement the <see cref="IAutoSave" /> interface.
/// </summary>
public abstract class BaseAutoSave : IAutoSave
{
    /// <summary>
    /// Parameterless constructor, so the properties can be set after construction.
    /// </summary>
    protected BaseAutoSave()
    {
    }

    /// <summary>
    /// Copies the form's identifiers, so the saved item keys to the same entity and revision.
    /// </summary>
    protected BaseAutoSave(EntityBaseFormModel model)
    {
        ArgumentNullException.ThrowIfNull(model);

        Id = model.Id;
        RevisionId = model.RevisionId;
    }

    public long Id
    {
        get;
        set;
    }

    public long? RevisionId
    {
        get;
        set;
    }
}

public interface IAutoSave
{
    /// <summary>
    ///     Gets the unique identifier of the entity.
    ///     This is typically used as the primary key in the database and the key in the auto-save dictionary.
    /// </summary>
    long Id { get; }

    /// <summary>
    ///     Gets the revision identifier of the entity, if applicable.
    ///     This is used to track changes to the entity over time.
    /// </summary>
    long? RevisionId { get; }

    /// <summary>
    ///     when the revision Id is not null, returns a combined key of the entity and revision IDs.
    ///     This is used to uniquely identify the entity and its revision in the key-value store.
    /// </summary>
    public string AutoSaveKey => RevisionId is not null ? $"{Id}-{RevisionId}" : $"{Id}";
}
