using Microsoft.Maui.Storage;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Implementation to provide files from the cache directory of the app.
/// </summary>
public class AnnotationsProvider : IAnnotationsProvider
{
    /// <summary>
    /// Provides file system information for cache directory.
    /// </summary>
    private readonly IFileSystem fileSystem;

    /// <summary>
    /// The annotations directory name, combined after <see cref="IFileSystem.CacheDirectory" />.
    /// </summary>
    private const string AnnotationsDirectory = "ZenvivanAnnotations";

    /// <summary>
    /// The images directory name, combined after <see cref="AnnotationsDirectory" />.
    /// </summary>
    private const string ImagesDirectory = "Images";

    /// <summary>
    /// The text files directory name, combined after <see cref="AnnotationsDirectory" />.
    /// </summary>
    private const string TextFilesDirectory = "TextFiles";

    /// <summary>
    /// Initializes a new instance of the <see cref="AnnotationsProvider" />
    /// class.
    /// </summary>
    /// <param name="fileSystem"></param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if <paramref name="fileSystem" /> is <c>null</c>.
    /// </exception>
    public AnnotationsProvider(IFileSystem fileSystem)
    {
        this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    /// <inheritdoc />
    public IEnumerable<FileInfo> GetAll(AnnotationType type)
    {
        string path = GetPath(type);

        // A missing directory means nothing has been saved yet, so an empty list is returned
        // instead of throwing.
        if (!Directory.Exists(path))
            return Array.Empty<FileInfo>();

        // Files removed between listing and reading are filtered out by the Exists check.
        return Directory.GetFiles(path)
            .Select(it => new FileInfo(it))
            .Where(it => it.Exists);
    }

    /// <inheritdoc />
    public async Task<Guid?> Save(
        AnnotationType type,
        Stream stream,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));

        // A new GUID is the file name, so saves never collide and the caller gets the id back to
        // find the file.
        Guid id = Guid.NewGuid();

        string path = GetPath(type);

        // Failure to create the directory is reported and turned into a null result instead of an
        // exception.
        try
        {
            Directory.CreateDirectory(path);
        }
        catch (Exception e)
        {
            e.OnIgnoredException();

            return null;
        }

        string filePath = Path.Combine(path, id.ToString());

        // On a failed or cancelled copy the partial file is deleted so GetAll never returns a
        // truncated annotation.
        try
        {
            // The file stream is disposed before the method returns, so the id returned refers to
            // a fully written, closed file.
            await using FileStream file = File.Create(filePath);
            await stream.SafeCopyToAsync(file, ct);
        }
        catch (Exception e)
        {
            e.OnIgnoredException();
            filePath.SafeDelete();

            return null;
        }

        return id;
    }

    /// <summary>
    /// Clears all annotations, or only those of the given type.
    /// </summary>
    public void ClearAll(AnnotationType? type = null)
    {
        // With no type, the whole annotations folder goes, including both image and text
        // subfolders.
        if (type == null)
            BaseDirectoryPath.SafeDeleteDirectory();
        else
            GetPath(type.Value).SafeDeleteDirectory();
    }

    /// <summary>
    /// READ ONLY base annotations directory path.
    /// </summary>
    private string BaseDirectoryPath =>
        Path.Combine(fileSystem.CacheDirectory, AnnotationsDirectory);

    /// <summary>
    /// Gets the path.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>The path of the annotation type.</returns>
    private string GetPath(AnnotationType type) =>
        type switch
        {
            AnnotationType.Image    => BaseImagesPath,
            AnnotationType.TextFile => BaseTextFilesPath,
            _                       => throw new ArgumentOutOfRangeException(nameof(type))
        };

    /// <summary>
    /// READ ONLY base images path.
    /// </summary>
    private string BaseImagesPath => Path.Combine(BaseDirectoryPath, ImagesDirectory);

    /// <summary>
    /// READ ONLY base text file path.
    /// </summary>
    private string BaseTextFilesPath => Path.Combine(BaseDirectoryPath, TextFilesDirectory);
}
