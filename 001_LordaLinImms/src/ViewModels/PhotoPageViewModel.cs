/*
 * Holds one page's display state: the image path when the file identified by Digest is stored,
 * otherwise a status message. The constructor picks between the two using isDownloading.
 * PhotoDownloadCompleted later replaces the message with the path, or with a failure text.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public partial class PhotoPageViewModel : ViewModel
{
  private readonly IFileManager fileManager;
  [Reactive]
  private string? imagePath;
  [Reactive]
  private string? message;

  public byte[] Digest { get; }
  
  public bool IsSignature { get; }

  public PhotoPageViewModel(PhotoModel model, IFileManager fileManager, bool isDownloading)
  {
    if (model == null)
    {
      throw new ArgumentNullException(nameof(model));
    }

    this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    
    Digest = model.Digest;
    IsSignature = model.IsSignature;

    // ImagePath and Message are set exclusively; a page starts with one of them, depending on
    // whether the file is already stored.
    if (fileManager.Exists(FileManagerType.File, Digest))
    {
      ImagePath = fileManager.GetPath(FileManagerType.File, Digest);
    } 
    else
    {
      Message =  isDownloading 
        ? AppResources.ImageIsBeingDownloaded 
        : AppResources.ImageDownloadFailed;
    }
  }

  public void PhotoDownloadCompleted(bool success)
  {
    // A reported success still needs the file to exist; otherwise the page shows the failure
    // message.
    if (success && fileManager.Exists(FileManagerType.File, Digest))
    {
      ImagePath = fileManager.GetPath(FileManagerType.File, Digest);
    }
    else
    {
      Message = AppResources.ImageDownloadFailed;
    }
  }
}
