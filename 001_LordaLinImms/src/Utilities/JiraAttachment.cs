namespace LordaLin.Imms.Utilities;

/// <summary>
/// Uploadable file for Jira attachments.
/// </summary>
public sealed class JiraAttachment
{
    /// <summary>
    /// Creates attachment metadata for file upload.
    /// </summary>
    /// <param name="fileName">Display file name in Jira.</param>
    /// <param name="sourcePath">Local file path.</param>
    /// <param name="contentType">MIME type.</param>
    public JiraAttachment(
        string fileName,
        string sourcePath,
        string contentType = "application/octet-stream")
    {
        // These checks mirror the ones in AttachFilesAsync. The default content type makes Jira
        // store the file as generic binary.
        ArgumentException.ThrowIfNullOrEmpty(fileName);
        ArgumentException.ThrowIfNullOrEmpty(sourcePath);
        ArgumentException.ThrowIfNullOrEmpty(contentType);

        FileName = fileName;
        SourcePath = sourcePath;
        // Only the path is stored. The file is opened at upload time, so it must still exist then.
        ContentType = contentType;
    }

    public string FileName { get; }

    public string SourcePath { get; }

    public string ContentType { get; }
}
