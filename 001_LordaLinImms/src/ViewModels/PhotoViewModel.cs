/*
 * Presents a pageable set of photo attachments and hands back the one chosen for editing.
 * SetParameter builds one PhotoPageViewModel per attachment and starts the given downloads in the
 * background; downloads report back per page through PhotoDownloadCompleted. Initialize runs after
 * SetParameter, loads the user's export permission and applies the current page. UpdatePageIndex
 * refreshes the Share and Edit buttons, the name and the caller's callback. DoEdit and DoClose
 * complete Result with the chosen model or null, and Dispose cancels Result if neither ran.
 */
using System.Reactive.Linq;
using System.Threading;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Encoding = System.Text.Encoding;
using Unit = System.Reactive.Unit;

namespace LordaLin.Imms.ViewModels;

public partial class PhotoViewModel : ViewModelWithBackStack<PhotoViewModel.Parameter>
{
  /// <summary>
  /// SetParameter dereferences AttachmentModels and DownloadActions with the null-forgiving
  /// operator, so both must be set; PageIndex must satisfy UpdatePageIndex's range check when
  /// Initialize runs.
  /// </summary>
  public class Parameter : ViewModelBackStackParameter
  {
    public ICollection<PhotoModel>? AttachmentModels { get; set; }
    public ICollection<DownloadFileNetworkAction>? DownloadActions { get; set; }
    public bool IsEditable { get; set; }
    public int PageIndex { get; set; }
    public Action<int>? OnPageIndexChanged { get; set; }
  }
  
  /// <summary>
  /// Completed by whichever of DoEdit or DoClose runs first; later TrySetResult calls are ignored.
  /// </summary>
  private readonly TaskCompletionSource<PhotoModel?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
  private readonly IFileManager fileManager;
  private readonly INetworkActionExecutor networkActionExecutor;
  private readonly IAnalyticsManager analyticsManager;
  private readonly IDataActionExecutor dataActionExecutor;
  private readonly IHasUserSession hasUserSession;
  private readonly IFileShareHelper fileShareHelper;
  private readonly IViewModelNavigator navigator;
  /// <summary>
  /// Empty until SetParameter runs, so an Initialize call before it fails the index check.
  /// </summary>
  private ICollection<PhotoModel> attachmentModels = ImmutableList<PhotoModel>.Empty;
  private Action<int>? onCurrentIndexChanged;
  /// <summary>
  /// Set by DoShare and deleted when the view is destroyed.
  /// </summary>
  private string? tmpFileDirectory;
  /// <summary>
  /// Combined with file existence in SetActionButtonsAvailable to decide IsShareable; canEdit does
  /// the same for IsEditable.
  /// </summary>
  private bool canExportEntityDetails;
  private bool canEdit;
  
  public Task<PhotoModel?> Result => result.Task;
  
  [Reactive]
  private bool isEditable;
  [Reactive]
  private bool isShareable;
  [Reactive]
  private int currentPageIndex;
  
  public ImmutableList<PhotoPageViewModel> PageViewModels { get; private set; } = null!;

  [Reactive]
  private string? name;
  
  public Func<Rect>? ShareSourceBoundsDelegate { get; set; }

  public ReactiveCommand<Unit, Unit> ShareCommand { get; }

  public ReactiveCommand<Unit, Unit> EditCommand { get; }
    
  public ReactiveCommand<Unit, Unit> CloseCommand { get; }
  
  public PhotoViewModel(
    IFileManager fileManager,
    INetworkActionExecutor networkActionExecutor,
    IAnalyticsManager analyticsManager,
    IDataActionExecutor dataActionExecutor,
    IHasUserSession hasUserSession,
    IFileShareHelper fileShareHelper,
    IViewModelNavigator navigator
    ) : base(navigator)
  {
    this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
    this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
    this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    this.fileShareHelper = fileShareHelper ?? throw new ArgumentNullException(nameof(fileShareHelper));
    this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
    
    ShareCommand = ReactiveCommand.Create(DoShare, this.WhenAnyValue(vm => vm.IsShareable).ObserveOn(RxApp.MainThreadScheduler));
    EditCommand = ReactiveCommand.Create(DoEdit, this.WhenAnyValue(vm => vm.IsEditable).ObserveOn(RxApp.MainThreadScheduler));
    CloseCommand = ReactiveCommand.Create(DoClose);
  }
  
  public async override Task Initialize(CancellationToken ct = default)
  {
    // A missing user raises InvalidOperationException. The permission is read before
    // UpdatePageIndex so IsShareable uses it.
    var user = await dataActionExecutor.Run(
                 (dc, ct) => dc.GetUserAsync(hasUserSession, ct),
                 ct
               )
               ?? throw new InvalidOperationException("user");
    
    canExportEntityDetails = user.CanExportEntityDetails();
    
    UpdatePageIndex(CurrentPageIndex);
  }

  public override void SetParameter(Parameter parameter)
  {
    if (parameter == null)
    {
      throw new ArgumentNullException(nameof(parameter));
    }

    base.SetParameter(parameter);
    attachmentModels = parameter.AttachmentModels!;
    canEdit = parameter.IsEditable;
    onCurrentIndexChanged = parameter.OnPageIndexChanged;
    // Assigned directly here; range checking and button updates happen later, in UpdatePageIndex
    // during Initialize.
    CurrentPageIndex = parameter.PageIndex;
    
    // Each page counts as downloading when any action's digest matches its digest byte for byte;
    // SequenceEqual is used because arrays compare by reference.
    PageViewModels = attachmentModels.Select(
    model => new PhotoPageViewModel(
                 model,
                 fileManager,
                 parameter.DownloadActions!.Any(it => it.Digest.SequenceEqual(model.Digest))
               )
    ).ToImmutableList();
    
    // Not awaited; results reach the pages later through PhotoDownloadCompleted.
    DownloadPhotosAsync(parameter.DownloadActions!).RunAndForget();
  }

  public void UpdatePageIndex(int index)
  {
    // Valid indexes are 0 to Count - 1; with three attachments, 0 to 2 pass and 3 throws. An empty
    // list rejects every index, including 0.
    if (index < 0 || index > attachmentModels.Count - 1)
    {
      throw new IndexOutOfRangeException(nameof(index));
    }
    
    CurrentPageIndex = index;
    
    SetActionButtonsAvailable(attachmentModels.ElementAt(index).Digest);
    onCurrentIndexChanged?.Invoke(CurrentPageIndex);
    Name = attachmentModels.ElementAt(index).Name;
  }

  public override void Dispose()
  {
    // Callers awaiting Result see a cancellation instead of waiting indefinitely when neither Edit
    // nor Close was used.
    if (!result.Task.IsCompleted)
    {
      result.TrySetCanceled();
    }

    base.Dispose();
  }

  #region Overrides
  protected override void OnViewDestroyed(ViewStateFlags flags)
  {
    tmpFileDirectory.SafeDeleteDirectory();
    base.OnViewDestroyed(flags);
  }
  #endregion
  
  #region Private Methods
  /// <summary>
  /// Actions run one at a time. A failure is logged and marks only that page as failed, and the
  /// loop moves on to the next action.
  /// </summary>
  private async Task DownloadPhotosAsync(ICollection<DownloadFileNetworkAction> downloadActions, CancellationToken ct = default)
  {
    if (!downloadActions.Any())
    {
      return;
    }

    foreach (var action in downloadActions)
    {
      try
      {
        await networkActionExecutor.Run(action, ct);
      }
      catch (Exception e)
      {
        ExceptionHandler.OnIgnoredException(e);
        PhotoDownloadCompleted(action.Digest, false);
        continue;
      }
      PhotoDownloadCompleted(action.Digest, true);
    }
  }
  
  private void PhotoDownloadCompleted(byte[] digest, bool success)
  {
    // A digest that matches no page is ignored. The buttons are refreshed only when the updated
    // page is the one on screen.
    var index = PageViewModels.FindIndex(it => it.Digest.SequenceEqual(digest));
    if (index < 0) return;
    PageViewModels[index].PhotoDownloadCompleted(success);
    
    if (CurrentPageIndex != index) return;
    
    SetActionButtonsAvailable(digest);
  }
  
  private void DoShare()
  {
    analyticsManager.Add(
      GetType(),
      "PhotoViewShare",
      nameof(DoShare)
    ).RunAndForget();

    // An empty Rect is used when no bounds delegate is set.
    var bounds = new Rect();

    if (ShareSourceBoundsDelegate != null)
    {
      bounds = ShareSourceBoundsDelegate.Invoke();
    }

    var filePath = GetCurrentFilePath();
    if (filePath == null || !File.Exists(filePath))
    {
      fileShareHelper.ShowFileNotFoundMessage(navigator);
      return;
    }

    // The copy goes into a "tmp" folder next to the stored file. The folder is deleted first, so a
    // previous share's copy does not remain.
    var directory = Path.GetDirectoryName(filePath) ??
                    throw new InvalidOperationException(nameof(filePath));
    tmpFileDirectory = Path.Combine(directory, "tmp");
    tmpFileDirectory.SafeDeleteDirectory();

    // The copy is named after the current page's Name, so the shared file carries that name
    // instead of the storage file name; File.Copy overwrites an existing file.
    var safeFilePath = FileNameValidator.GetSafeFilename(Name);
    var sanitizedFilePath = Path.Combine(tmpFileDirectory, safeFilePath);
    
    try
    {
      Directory.CreateDirectory(tmpFileDirectory);
      
      File.Copy(filePath, sanitizedFilePath, true);
    }
    catch (Exception e)
    {
      ExceptionHandler.OnIgnoredException(e);
      fileShareHelper.ShowFileSharingErrorMessage(navigator);
      return;
    }

    fileShareHelper.ShowShareUi(bounds, sanitizedFilePath, safeFilePath);
  }
  
  private string? GetCurrentFilePath()
  {
    // ImagePath is null while a page's file is missing, which DoShare reports as file not found.
    return PageViewModels.ElementAt(CurrentPageIndex).ImagePath;
  }

  private void DoEdit()
  {
    var model = attachmentModels.ElementAt(CurrentPageIndex);
    analyticsManager.Add(
      GetType(),
      "PhotoViewEdit",
      nameof(DoEdit),
      AnalyticsEventProperties.WithProperty(
        AppResources.DigestInternal,
        model.Digest is not null
          ? Convert.ToHexStringLower(model.Digest)
          : string.Empty
        )
      ).RunAndForget();

    result.TrySetResult(model);
  }

  private void DoClose()
  {
    analyticsManager.Add(
      GetType(),
      "PhotoViewClose",
      nameof(DoClose)
    ).RunAndForget();
        
    result.TrySetResult(null);
  }

  private void SetActionButtonsAvailable(byte[] digest)
  {
    // A null digest leaves IsEditable and IsShareable at their previous values.
    if (digest is null)
    {
      return;
    }

    // Both buttons also require the file to be stored, so they stay disabled while a page is still
    // downloading or failed.
    IsEditable = canEdit && fileManager.Exists(FileManagerType.File, digest);
    IsShareable = canExportEntityDetails && fileManager.Exists(FileManagerType.File, digest);
  }
  #endregion
}
