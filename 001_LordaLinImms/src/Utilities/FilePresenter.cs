namespace LordaLin.Imms.Utilities;

/// <summary>
/// Base of the platform file presenters: hands a stored file to the platform under its own name,
/// from a copy in the session's file-copies folder (the store keeps files by digest only).
/// </summary>
public abstract class FilePresenter : IFilePresenter
{
    private const string CopiesFolderName = "FileCopies";

    protected FilePresenter(IFileManager fileManager, IViewModelNavigator navigator)
    {
        FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        Navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
    }

    protected IFileManager FileManager { get; }

    protected IViewModelNavigator Navigator { get; }

    public Task DisplayFile(FileMetaData fileMetaData, string fileName, CancellationToken ct = default) =>
        ShareFileAsync(fileMetaData, fileName, ct);

    /// <summary>
    /// Copies the stored file with this digest to the copies folder as fileName and returns the copy's
    /// path; null when the file is not stored or there is no session folder.
    /// </summary>
    public string GetFileCopy(byte[] digest, string fileName)
    {
        ArgumentNullException.ThrowIfNull(digest);
        var baseDirectory = GetFilesBaseDirectory();
        if (baseDirectory == null || !FileManager.Exists(FileManagerType.File, digest))
            return null;

        var name = string.Concat((string.IsNullOrWhiteSpace(fileName) ? "file" : Path.GetFileName(fileName))
            .Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        // One folder per digest, so two files with the same name don't overwrite each other.
        var folder = Path.Combine(baseDirectory, CopiesFolderName, Convert.ToHexString(digest));
        Directory.CreateDirectory(folder);
        var copyPath = Path.Combine(folder, name);
        if (!File.Exists(copyPath))
            File.Copy(FileManager.GetPath(FileManagerType.File, digest), copyPath);
        return copyPath;
    }

    /// <summary>Deletes the file copies of the current session, or of the given one.</summary>
    public void DeleteFileCopies(UserSession? session = null)
    {
        var baseDirectory = session == null ? GetFilesBaseDirectory() : GetFilesBaseDirectory(session);
        if (baseDirectory == null)
            return;
        var folder = Path.Combine(baseDirectory, CopiesFolderName);
        if (Directory.Exists(folder))
            Directory.Delete(folder, recursive: true);
    }

    /// <summary>
    /// The local copy of the file to hand on, or null (after telling the user) when it is not stored.
    /// </summary>
    protected async Task<string?> GetFileAsync(FileMetaData fileMetaData, string fileName, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(fileMetaData);
        var copy = fileMetaData.Digest == null ? null : GetFileCopy(fileMetaData.Digest, fileName);
        if (copy == null)
            await Navigator.NavigateMessage(AppResources.FileNotFound, ct: ct);
        return copy;
    }

    protected abstract Task ShareFileAsync(FileMetaData fileMetaData, string fileName, CancellationToken ct = default);

    /// <summary>The current session's folder for files, or null without a session.</summary>
    protected abstract string? GetFilesBaseDirectory();

    protected abstract string? GetFilesBaseDirectory(UserSession session);
}
