/*
 * Stores auto save contents as text files under the user session's path, in
 * AutoSaves/<id>/AutoSave, with AutoSave.backup as a temporary copy. Store copies any existing
 * primary to the backup, writes the new contents, then deletes the backup; when the write fails,
 * the backup is copied back over the primary. Loads try the primary and then the backup, and the
 * typed overloads skip a file whose text FormAutoSaveJsonSerializer cannot deserialize to the
 * given type. Most errors are passed to ExceptionHandler and turned into null, false or an empty
 * array, while cancellation is rethrown.
 */
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public class FileAutoSavePersistence : IAutoSavePersistenceFacade, ITypedAutoSavePersistenceFacade
{
    private const string AutoSavePath = "AutoSaves";
    private const string AutoSaveFileName = "AutoSave";
    private const string AutoSaveBackUpFileExtension = ".backup";

    private readonly IHasUserSession hasUserSession;

    /// <summary>
    /// Evaluated on every access, so each path follows the current session's path.
    /// </summary>
    private string BaseDirectory => Path.Combine(hasUserSession.UserSession.Path, AutoSavePath);

    /// <summary>
    /// Construct the file auto save persistence.
    /// </summary>
    public FileAutoSavePersistence(IHasUserSession hasUserSession)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    }
    
    /// <summary>
    /// Load the serialized contents.
    /// </summary>
    public Task<string?> Load(string restorableId, CancellationToken ct = default)
    {
        // A null or empty id throws ArgumentNullException, as in every public method here that
        // takes an id.
        if (string.IsNullOrEmpty(restorableId))
        {
            throw new ArgumentNullException(nameof(restorableId));
        }

        ct.ThrowIfCancellationRequested();

        // The helper's task is returned without being awaited, so this try only catches exceptions
        // raised before the helper's first await; failures while reading are handled inside
        // TryLoadContents.
        try
        {
            return LoadPrimaryOrBackupWithoutType(restorableId, ct);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
            return Task.FromResult<string?>(null);
        }
    }

    /// <summary>
    /// Load the serialized contents.
    /// </summary>
    public async Task<string?> Load(string restorableId, Type autoSaveType, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(restorableId))
        {
            throw new ArgumentNullException(nameof(restorableId));
        }

        ct.ThrowIfCancellationRequested();

        try
        {
            // Awaited, unlike the untyped overload, so a failure at any point of the load is
            // caught here and becomes null.
            return await LoadFromPrimaryOrBackup(restorableId, autoSaveType, ct);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
            return null;
        }
    }

    /// <summary>
    /// Store auto save information.
    /// </summary>
    public async Task Store(string restorableId, string contents, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(restorableId))
        {
            throw new ArgumentNullException(nameof(restorableId));
        }

        // Empty contents are rejected, so Store never writes an empty primary file.
        if (string.IsNullOrEmpty(contents))
        {
            throw new ArgumentNullException(nameof(contents));
        }

        ct.ThrowIfCancellationRequested();

        var path = GenerateDirectoryPath(restorableId);
        var filePath = GenerateRestorableFilePath(restorableId);
        var backUpFilePath = GenerateRestorableFilePath(restorableId, true);
        
        try
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // The current primary is kept as the backup while the new contents are written, so a
            // failed write can be rolled back.
            if (File.Exists(filePath))
            {
                File.Copy(filePath, backUpFilePath, true);
            }

            await File.WriteAllTextAsync(filePath, contents, ct);
            // After a successful write the backup is deleted, so normally only the primary file
            // remains.
            FileExtensions.SafeDelete(backUpFilePath);
        }
        catch (OperationCanceledException)
        {
            // Restore the previous contents so a partially written primary file is not left behind.
            try
            {
                if (File.Exists(backUpFilePath))
                {
                    File.Copy(backUpFilePath, filePath, true);
                }
                else
                {
                    // With no backup there was no earlier primary, so the partial primary is
                    // deleted instead of restored.
                    FileExtensions.SafeDelete(filePath);
                }
            }
            catch (Exception restoreEx)
            {
                ExceptionHandler.OnIgnoredException(restoreEx);
            }

            throw;
        }
        catch (Exception ex)
        {
            // Other failures are reported and swallowed, so Store does not throw for I/O errors.
            // When a backup exists it is copied over the possibly partial primary and left in
            // place.
            ExceptionHandler.OnIgnoredException(ex);

            try
            {
                if (File.Exists(backUpFilePath))
                {
                    File.Copy(backUpFilePath, filePath, true);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception backupEx)
            {
                ExceptionHandler.OnIgnoredException(backupEx);
            }

        }
    }

    /// <summary>
    /// Determine if auto save information exists.
    /// </summary>
    public bool Exists(string restorableId)
    {
        if (string.IsNullOrEmpty(restorableId))
        {
            throw new ArgumentNullException(nameof(restorableId));
        }

        var filePath = GenerateRestorableFilePath(restorableId);
        var backUpFilePath = GenerateRestorableFilePath(restorableId, true);
        // Existence here means the primary or the backup can be opened for reading; the contents
        // are not checked.
        return CanAccessFile(filePath) || CanAccessFile(backUpFilePath);
    }

    /// <summary>
    /// Determine if auto save information exists.
    /// </summary>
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

        var filePath = GenerateRestorableFilePath(restorableId);
        var backUpFilePath = GenerateRestorableFilePath(restorableId, true);
        // A file counts only if its text deserializes to autoSaveType, so a corrupt primary with a
        // valid backup still returns true.
        return HasRestorableFile(filePath, autoSaveType) || HasRestorableFile(backUpFilePath, autoSaveType);
    }

    /// <summary>
    /// Remove all auto save information by its identifier.
    /// </summary>
    public void Remove(string restorableId)
    {
        if (string.IsNullOrEmpty(restorableId))
        {
            throw new ArgumentNullException(nameof(restorableId));
        }

        var path = GenerateDirectoryPath(restorableId);

        try
        {
            if (Directory.Exists(path))
            {
                // Deletes the whole per-id folder, so the primary, the backup and any other files
                // go together.
                Directory.Delete(path, true);
            }
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }
    }

    /// <summary>
    /// Gets the date and time that the auto save information was saved.
    /// </summary>
    public DateTime? GetSaveDate(string restorableId)
    {
        if (string.IsNullOrEmpty(restorableId))
        {
            throw new ArgumentNullException(nameof(restorableId));
        }

        try
        {
            var path = GenerateRestorableFilePath(restorableId);

            // The primary's last write time is preferred; without a primary, the newest last write
            // time of any file in the folder, such as a leftover backup, is used.
            if (File.Exists(path))
            {
                return File.GetLastWriteTime(path);
            }

            var directory = GenerateDirectoryPath(restorableId);

            if (!Directory.Exists(directory))
            {
                return null;
            }

            // The cast to DateTime? makes Max return null for an empty folder instead of throwing.
            return Directory.EnumerateFiles(directory)
                .Select(File.GetLastWriteTime)
                .Cast<DateTime?>()
                .Max();
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }

        return null;
    }
    
    /// <summary>
    /// Gets all the identifiers of the restorable information that has been auto saved.
    /// </summary>
    public IEnumerable<string> GetAutoSavedIds()
    {
        try
        {
            if (Directory.Exists(BaseDirectory))
            {
                // Each subfolder name is one id. ToArray runs the enumeration inside the try, so
                // errors while listing are caught here.
                return Directory.EnumerateDirectories(BaseDirectory)
                    .Select(Path.GetFileName)
                    .Where(autoSaveId => !string.IsNullOrEmpty(autoSaveId))
                    .ToArray();
            }
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }

        return Array.Empty<string>();
    }

    /// <summary>
    /// Returns only the per-id folder path; the folder is neither created nor checked.
    /// </summary>
    public string GetAutoSavePath(string restorableId)
    {
        if (string.IsNullOrEmpty(restorableId))
        {
            throw new ArgumentNullException(nameof(restorableId));
        }

        return GenerateDirectoryPath(restorableId);
    }
    
    private string GenerateRestorableFilePath(string restorableId, bool backup = false)
    {
        return Path.Combine(GenerateDirectoryPath(restorableId), AutoSaveFileName + (backup ? AutoSaveBackUpFileExtension : string.Empty));
    }

    private string GenerateDirectoryPath(string restorableId)
    {
        return Path.Combine(BaseDirectory, restorableId);
    }

    private async Task<string?> LoadFromPrimaryOrBackup(string restorableId, Type autoSaveType, CancellationToken ct)
    {
        var contents = await TryLoadRestorableContents(GenerateRestorableFilePath(restorableId), autoSaveType, ct);

        // The backup is read only when the primary is missing, unreadable or not deserializable to
        // the type.
        contents ??= await TryLoadRestorableContents(GenerateRestorableFilePath(restorableId, true), autoSaveType, ct);

        return contents;
    }

    private async Task<string?> LoadPrimaryOrBackupWithoutType(string restorableId, CancellationToken ct)
    {
        var contents = await TryLoadContents(GenerateRestorableFilePath(restorableId), ct);

        contents ??= await TryLoadContents(GenerateRestorableFilePath(restorableId, true), ct);

        return contents;
    }

    /// <summary>
    /// Load the backup serialized contents.
    /// </summary>
    public Task<string?> LoadBackup(string restorableId, Type autoSaveType, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(restorableId))
        {
            throw new ArgumentNullException(nameof(restorableId));
        }

        if (autoSaveType == null)
        {
            throw new ArgumentNullException(nameof(autoSaveType));
        }

        ct.ThrowIfCancellationRequested();

        try
        {
            // Only the backup is read, and Store deletes it after each successful write; as in the
            // untyped Load, the task is returned without being awaited.
            return TryLoadRestorableContents(GenerateRestorableFilePath(restorableId, true), autoSaveType, ct);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
            return Task.FromResult<string?>(null);
        }
    }

    private static async Task<string?> TryLoadRestorableContents(string filePath, Type autoSaveType, CancellationToken ct)
    {
        if (!File.Exists(filePath))
        {
            return null;
        }

        try
        {
            var contents = await File.ReadAllTextAsync(filePath, ct);

            // The raw text is returned only when it deserializes to autoSaveType; text that fails
            // the check is treated like a missing file.
            return FormAutoSaveJsonSerializer.CanDeserialize(contents, autoSaveType) ? contents : null;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
            return null;
        }
    }

    private static async Task<string?> TryLoadContents(string filePath, CancellationToken ct)
    {
        if (!File.Exists(filePath))
        {
            return null;
        }

        try
        {
            return await File.ReadAllTextAsync(filePath, ct);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
            return null;
        }
    }

    private static bool HasRestorableFile(string filePath, Type autoSaveType)
    {
        if (!File.Exists(filePath))
        {
            return false;
        }

        try
        {
            // The whole file is read synchronously on every call.
            return FormAutoSaveJsonSerializer.CanDeserialize(File.ReadAllText(filePath), autoSaveType);
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
            return false;
        }
    }

    private static bool CanAccessFile(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return false;
        }

        try
        {
            // Opening and immediately closing a read stream is the access test; any failure, such
            // as denied access, gives false.
            using var stream = File.OpenRead(filePath);
            return true;
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
            return false;
        }
    }
}
