/*
 * Lets the user edit a working copy of a stored file and, on save, stores the edited content under
 * its new hash. SetParameter supplies the source digest and naming hints and must run before
 * Initialize. Initialize copies the source file to FilePath, or closes the view when the digest is
 * missing or not stored. DoSaveAsync hashes the working copy, records whether that hash was
 * already stored, writes it through the file manager and closes. Dispose deletes the working copy
 * and only then completes Result and EditResult, so callers awaiting them get the outcome once the
 * view model is disposed.
 */
using System.Reactive.Linq;
using System.Threading;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Unit = System.Reactive.Unit;

namespace LordaLin.Imms.ViewModels;

public sealed partial class PhotoEditViewModel : ViewModelWithBackStack<PhotoEditViewModel.Parameter>
{
  /// <summary>
  /// Digest identifies the source file in the file manager; Name and ContentType only shape the
  /// working copy's file name.
  /// </summary>
  public sealed class Parameter : ViewModelBackStackParameter
  {
    public byte[]? Digest { get; set; }
    public string? Name { get; set; }
    public string? ContentType { get; set; }
  }
  
  /// <summary>
  /// Base name used when Name is null or whitespace.
  /// </summary>
  private const string FileName = "photo_temporal";
  
  /// <summary>
  /// Both sources are completed only in Dispose. RunContinuationsAsynchronously keeps awaiting
  /// callers' continuations from running inline inside Dispose.
  /// </summary>
  private readonly TaskCompletionSource<byte[]?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
  private readonly TaskCompletionSource<PhotoEditResult?> editResult = new(TaskCreationOptions.RunContinuationsAsynchronously);
  private readonly IFileManager fileManager;
  private readonly IFilePresenter filePresenter;
  private readonly IAnalyticsManager analyticsManager;
  private byte[]? digest;
  /// <summary>
  /// Set only after a successful Save; null means nothing was saved, which Dispose reports as a
  /// null result.
  /// </summary>
  private byte[]? newDigest;
  [Reactive]
  private string? filePath;
  /// <summary>
  /// Gates SaveCommand. DoSaveAsync clears it for the whole save and restores it unless the file
  /// was stored, so a finished save cannot be started again.
  /// </summary>
  [Reactive] private bool canSave = true;
  /// <summary>
  /// True when a file under the edited content's hash was already stored before this save; passed
  /// out through PhotoEditResult.
  /// </summary>
  private bool newDigestExistedBeforeSave;

  public readonly IHasUserSession HasUserSession;
  
  public Task<byte[]?> Result => result.Task;
  
  public Task<PhotoEditResult?> EditResult => editResult.Task;
  
  public string? Name { get; private set; }
  
  public string? ContentType { get; private set; }
  
  /// <summary>
  /// Awaited before anything else in a save; if it throws, the save is abandoned with a failure
  /// message.
  /// </summary>
  public Func<Task>? SavePreAction { get; set; }

  public ReactiveCommand<Unit, Unit> NotSupportedDeviceCommand { get; }
    
  public ReactiveCommand<Unit, Unit> SaveCommand { get; }
  
  public ReactiveCommand<Unit, Unit> CloseCommand { get; }

  public PhotoEditViewModel(
    IViewModelNavigator navigator,
    IFileManager fileManager,
    IFilePresenter filePresenter,
    IHasUserSession hasUserSession,
    IAnalyticsManager analyticsManager
    ) : base(navigator)
  {
    this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    this.filePresenter = filePresenter ?? throw new ArgumentNullException(nameof(filePresenter));
    HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
    
    NotSupportedDeviceCommand = ReactiveCommand.CreateFromTask(NotSupportedDeviceAsync);
    // CanSave changes are observed on the main thread scheduler, so the command's can-execute
    // state is updated on the UI thread.
    SaveCommand = LockableReactiveCommand.CreateFromTask(
      FuncDecorator.SynchronizedTaskNoWait(DoSaveAsync),
      this.WhenAnyValue(vm => vm.CanSave).ObserveOn(RxApp.MainThreadScheduler)
    );
    CloseCommand = LockableReactiveCommand.CreateFromTask(DoCloseAsync);
  }

  public override Task Initialize(CancellationToken ct = default) => InitializeFileAsync(ct);

  public override void Dispose()
  {
    // The working copy is removed before the results are published; the TrySet calls do not throw
    // if Dispose runs again.
    if (FilePath is not null && File.Exists(FilePath))
    {
      File.Delete(FilePath);
    }

    result.TrySetResult(newDigest);
    editResult.TrySetResult(newDigest is not null ? new PhotoEditResult(newDigest, newDigestExistedBeforeSave) : null);
    base.Dispose();
  }

  /// <summary>
  /// Must run before Initialize, because InitializeFileAsync reads digest, Name and ContentType.
  /// </summary>
  public sealed override void SetParameter(Parameter parameter)
  {
    base.SetParameter(parameter);
    digest = parameter.Digest;
    Name = parameter.Name;
    ContentType = parameter.ContentType;
  }

  private async Task InitializeFileAsync(CancellationToken ct = default)
  {
    // With no source the view closes and FilePath stays null, so a later save returns early and
    // Dispose has nothing to delete.
    if (digest == null || !fileManager.Exists(FileManagerType.File, digest))
    {
      await DoCloseAsync(ct);
      return;
    }

    var imageFileName = GetImageFileName();
    // Edits happen on this copy, so the file stored under the original digest is left unchanged
    // until a save stores new content.
    FilePath = filePresenter.GetFileCopy(digest, imageFileName);
  }

  private async Task NotSupportedDeviceAsync(CancellationToken ct = default)
  {
    await analyticsManager.Add(
      GetType(),
      "PhotoEditViewNotSupported",
      nameof(NotSupportedDeviceAsync)
    );

    await Navigator.Close(this, ct: ct);

    await Navigator.NavigateMessage(AppResources.ThisDeviceDoesNotSupportPdfForms, ct: ct);
  }

  private async Task DoSaveAsync(CancellationToken ct = default)
  {
    // A missing working copy returns without a message; the outer finally then re-enables saving.
    CanSave = false;
    
    var saved = false;
    
    try
    {
      if (SavePreAction != null)
      {
        try
        {
          await SavePreAction();
        }
        catch (Exception e)
        {
          ExceptionHandler.OnIgnoredException(e);
          await Navigator.NavigateMessage(AppResources.FailedToSave, ct: ct);
          return;
        }
      }

      await analyticsManager.Add(
        GetType(),
        "PhotoEditViewSave",
        nameof(DoSaveAsync)
      );

      if (FilePath is null || !File.Exists(FilePath))
      {
        return;
      }
    
      FileStream? stream = null;

      try
      {
        // Hashing reads the stream and moves its position, so it is rewound, or reopened when not
        // seekable, before Save reads it again.
        stream = new FileStream(FilePath, FileMode.Open);
        var fileHash = fileManager.GetFileHash(stream);
        if (fileHash is null)
        {
          await Navigator.NavigateMessage(AppResources.FailedToSave, ct: ct);
          return;
        }

        if (stream.CanSeek)
        {
          stream.Seek(0, SeekOrigin.Begin);
        }
        else
        {
          await stream.DisposeAsync();
          stream = new FileStream(FilePath, FileMode.Open);
        }

        // Checked before Save so the flag describes the state before this write.
        newDigestExistedBeforeSave = fileManager.Exists(FileManagerType.File, fileHash);
        await fileManager.Save(FileManagerType.File, stream, fileHash, ct);
        newDigest = fileHash;
      }
      catch (IOException e)
      {
        ExceptionHandler.OnIgnoredException(e);
        await Navigator.NavigateMessage(AppResources.FailedToSave, ct: ct);
        return;
      }
      finally
      {
        if (stream is not null)
        {
          await stream.DisposeAsync();
        }
      }
    
    
      // Set before Close, so CanSave stays false once the file is stored, even if closing throws.
      saved = true;
      await Navigator.Close(this, ct: ct);
    }
    finally
    {
      if (!saved)
      {
        CanSave = true;
      }
    }
  }

  private async Task DoCloseAsync(CancellationToken ct = default)
  {
    await analyticsManager.Add(
      GetType(),
      "PhotoEditViewClose",
      nameof(DoCloseAsync)
    );
        
    await Navigator.Close(this, ct: ct);
  }

  private string GetImageFileName()
  {
    // The name is passed through GetSafeFilename first. A name that already has an extension, such
    // as "scan.jpg", is returned unchanged, as is any name when ContentType is blank.
    var name = FileNameValidator.GetSafeFilename(string.IsNullOrWhiteSpace(Name) ? FileName : Name);
    
    if (!string.IsNullOrWhiteSpace(Path.GetExtension(name)) || string.IsNullOrWhiteSpace(ContentType))
    {
      return name;
    }
    
    // Appends the first non-blank extension listed for ContentType; for example, "scan" with a
    // first extension "png" becomes "scan.png". If no such extension exists, the bare name is
    // kept.
    foreach (var extension in MimeTypes.GetMimeTypeExtensions(ContentType))
    {
      if (!string.IsNullOrWhiteSpace(extension))
      {
        return name + "." + extension;
      }
    }

    return name;
  }
}
