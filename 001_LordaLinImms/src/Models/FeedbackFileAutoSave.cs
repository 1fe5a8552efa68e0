/*
 * Holds one attached file's metadata for a feedback draft. The constructor copies the fields from
 * a FileMetaData, and ToFileMetaData builds a new FileMetaData from them when the draft is
 * restored.
 */
namespace LordaLin.Imms.Models;

public class FeedbackFileAutoSave
{
  public string ContentType { get; set; }
  public byte[] Digest { get; set; }
  public string OriginalName { get; set; }
  public long Size { get; set; }
  public bool ThumbnailGenerationFailed { get; set; }
  public bool ThumbnailSupported { get; set; }

  private FeedbackFileAutoSave() {}

  public FeedbackFileAutoSave(FileMetaData file)
  {
    ArgumentNullException.ThrowIfNull(file);

    ContentType = file.ContentType;
    // The digest identifies stored file content; Restore checks it with the file manager before
    // reattaching the file.
    Digest = file.Digest;
    OriginalName = file.OriginalName;
    Size = file.Size;
    ThumbnailGenerationFailed = file.ThumbnailGenerationFailed;
    ThumbnailSupported = file.ThumbnailSupported;
  }

  public FileMetaData ToFileMetaData()
  {
    return new FileMetaData
    {
      ContentType = ContentType!,
      Digest = Digest,
      OriginalName = OriginalName,
      Size = Size,
      ThumbnailGenerationFailed = ThumbnailGenerationFailed,
      ThumbnailSupported = ThumbnailSupported
    };
  }
}
