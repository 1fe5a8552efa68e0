/*
 * Backs one page of a what's-new sequence. A page shows text, several images, one image or one
 * video. On Initialize, an image or video page uses the file if it already exists locally and
 * otherwise queues a download job. When a saved-file event arrives for the same app version and
 * media id, the page records the local path. After each event it handles, it flips
 * RefreshUiToggle.
 */
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class WhatsNewPageViewModel : ViewModelWithBackStack<ViewModelBackStackParameter>
{
    private readonly IWhatsNewFileManager whatsNewFileManager;
    private readonly IDownloadManager downloadManager;

    [Reactive]
    private WhatsNewPageModel pageModel;

    /// <summary>
    /// The toggle's value carries no meaning; only the change notification raised by flipping it
    /// matters to bound views.
    /// </summary>
    [Reactive]
    private bool refreshUiToggle;

    public WhatsNewPageViewModel(
        WhatsNewPageModel pageModel,
        IViewModelNavigator navigator,
        IWhatsNewFileManager whatsNewFileManager,
        IDownloadManager downloadManager,
        int page,
        bool isLastPage)
        : base(navigator)
    {
        this.whatsNewFileManager = whatsNewFileManager ?? throw new ArgumentNullException(nameof(whatsNewFileManager));
        this.downloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
        this.pageModel = pageModel ?? throw new ArgumentNullException(nameof(pageModel));
        // Page and IsLastPage are stored as given and not checked against anything.
        Page = page;
        IsLastPage = isLastPage;
    }

    public string? ImagePath { get; private set; }
    public string? VideoPath { get; private set; }

    public int Page { get; }
    public bool IsLastPage { get; }

    public override Task Initialize(CancellationToken ct = default) => DoInitializeAsync(ct);

    public void HandleWhatsNewFileSavedEvent(WhatsNewFileSavedEvent @event)
    {
        // Image and video pages take only the saved file for their own media id.
        if (PageModel.AppVersion != @event.AppVersion)
            return;

        switch (PageModel.PageModelType)
        {
            case WhatsNewPageType.Image:
                if (PageModel.ImageMediaModel?.MediaId != @event.MediaId)
                    return;
                ImagePath = @event.LocalPath;
                RefreshUiToggle = !RefreshUiToggle;
                break;
            case WhatsNewPageType.Video:
                if (PageModel.VideoMediaModel?.MediaId != @event.MediaId)
                    return;
                VideoPath = @event.LocalPath;
                RefreshUiToggle = !RefreshUiToggle;
                break;
            // These page types refresh on any saved file for their app version, with no media id
            // check.
            case WhatsNewPageType.MultiImage:
            case WhatsNewPageType.Text:
                RefreshUiToggle = !RefreshUiToggle;
                break;
            default:
                // An unknown page type throws, which also applies to the page type check in
                // DoInitializeAsync.
                throw new ArgumentOutOfRangeException();
        }
    }

    private async Task DoInitializeAsync(CancellationToken ct)
    {
        switch (PageModel.PageModelType)
        {
            case WhatsNewPageType.Image:
                // An image page without an image media model throws rather than showing an empty
                // page.
                var imageModel = PageModel.ImageMediaModel ?? throw new InvalidOperationException("PageModel.ImageMediaModel == null");
                if (whatsNewFileManager.Exists(PageModel.AppVersion, imageModel.MediaId))
                {
                    // When the file already exists, the path is set and no download is queued.
                    ImagePath = whatsNewFileManager.GetFilePath(PageModel.AppVersion, imageModel.MediaId);
                    return;
                }

                // ImagePath stays null until a matching saved-file event arrives; the job's
                // Created time is local time.
                await downloadManager.Add(new DownloadJob
                {
                    Created = DateTime.Now,
                    Type = DownloadType.WhatsNewFile,
                    WhatsNewAppVersion = PageModel.AppVersion,
                    WhatsNewMediaId = imageModel.MediaId,
                    WhatsNewMediaUrl = imageModel.MediaUrl
                }, ct);
                break;
            case WhatsNewPageType.Video:
                // A video page without a video media model throws, like the image case.
                var videoModel = PageModel.VideoMediaModel ?? throw new InvalidOperationException("PageModel.VideoMediaModel == null");
                if (whatsNewFileManager.Exists(PageModel.AppVersion, videoModel.MediaId))
                {
                    VideoPath = whatsNewFileManager.GetFilePath(PageModel.AppVersion, videoModel.MediaId);
                    return;
                }

                await downloadManager.Add(new DownloadJob
                {
                    Created = DateTime.Now,
                    Type = DownloadType.WhatsNewFile,
                    WhatsNewAppVersion = PageModel.AppVersion,
                    WhatsNewMediaId = videoModel.MediaId,
                    WhatsNewMediaUrl = videoModel.MediaUrl
                }, ct);
                break;
            // Multi-image and text pages need no download here.
            case WhatsNewPageType.MultiImage:
            case WhatsNewPageType.Text:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
