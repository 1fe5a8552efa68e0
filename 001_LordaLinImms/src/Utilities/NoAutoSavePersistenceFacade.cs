/*
 * Satisfies both auto-save persistence interfaces while keeping nothing. Loads give null,
 * existence checks false, the save date null and the id list empty, and Store and Remove discard
 * their input. Most methods still check their arguments and throw ArgumentNullException for a null
 * or empty id.
 */
namespace LordaLin.Imms.Utilities;

public sealed class NoAutoSavePersistenceFacade : IAutoSavePersistenceFacade, ITypedAutoSavePersistenceFacade
{
    /// <summary>
    /// Neither Load overload checks restorableId, so any value, null included, just yields null.
    /// </summary>
    public Task<string?> Load(string restorableId, CancellationToken ct)
    {
        return Task.FromResult<string?>(null);
    }

    public Task<string?> Load(string restorableId, Type autoSaveType, CancellationToken ct)
    {
        return Task.FromResult<string?>(null);
    }

    public Task Store(string restorableId, string contents, CancellationToken ct)
    {
        if (string.IsNullOrEmpty(restorableId))
        {
            throw new ArgumentNullException(nameof(restorableId));
        }

        // Empty contents are refused too, reported as ArgumentNullException even for an empty
        // string.
        if (string.IsNullOrEmpty(contents))
        {
            throw new ArgumentNullException(nameof(contents));
        }

        return Task.CompletedTask;
    }

    public bool Exists(string restorableId)
    {
        if (string.IsNullOrEmpty(restorableId))
        {
            throw new ArgumentNullException(nameof(restorableId));
        }

        return false;
    }

    public bool Exists(string restorableId, Type autoSaveType)
    {
        if (string.IsNullOrEmpty(restorableId))
        {
            throw new ArgumentNullException(nameof(restorableId));
        }

        if (autoSaveType == null)
        {
            throw new ArgumentNullException(nameof(autoSaveType));
        }

        return false;
    }

    public void Remove(string restorableId)
    {
        if (string.IsNullOrEmpty(restorableId))
        {
            throw new ArgumentNullException(nameof(restorableId));
        }
    }

    public DateTime? GetSaveDate(string restorableId)
    {
        if (string.IsNullOrEmpty(restorableId))
        {
            throw new ArgumentNullException(nameof(restorableId));
        }

        return null;
    }

    public IEnumerable<string> GetAutoSavedIds()
    {
        return Enumerable.Empty<string>();
    }

    public string GetAutoSavePath(string restorableId)
    {
        if (string.IsNullOrEmpty(restorableId))
        {
            throw new ArgumentNullException(nameof(restorableId));
        }

        // Returns the system temp directory itself for every id, not a path specific to
        // restorableId.
        return System.IO.Path.GetTempPath();
    }
}
