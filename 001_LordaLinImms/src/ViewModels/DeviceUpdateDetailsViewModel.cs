/*
 * Shows one device update: its comment, author, creation date and file attachments, and fetches
 * any attachment thumbnails not yet on disk. SetParameter stores the update id, which Initialize
 * then uses to query the update and build Model. If the device and the update both have sync ids,
 * the server is reachable and no download is already running, Initialize also runs a batch of
 * thumbnail downloads. As each download finishes, the matching attachment is marked as downloaded.
 * Clicking an image attachment opens all images in order, starting at the clicked one, while any
 * other file opens on its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.ViewModels;

public sealed class DeviceUpdateDetailsViewModel : ViewModelWithBackStack<DeviceUpdateDetailsViewModel.Parameter>
{
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public required long DeviceUpdateId { get; init; }
    }

    private readonly IDataActionExecutor dataActionExecutor;
    public readonly IFileManager FileManager;
    public readonly IEventBus EventBus;
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly IEntityUpdateFileManager entityUpdateFileManager;
    private readonly IAnalyticsManager analyticsManager;
    private readonly INetworkStatusMonitor networkStatusMonitor;
    /// <summary>
    /// This is set in SetParameter and read by the query, so SetParameter must come before
    /// Initialize.
    /// </summary>
    private long deviceUpdateId;
    /// <summary>
    /// This is non-null only while a thumbnail batch is running. While it is set, a repeated load
    /// skips starting a second batch.
    /// </summary>
    private CancellationTokenSource? downloadCancellationTokenSource;

    [AllowNull, DisallowNull]
    public DeviceUpdateDetailsModel Model { get; private set; }

    public ReactiveCommand<BaseUpdateListModel.AttachmentModel, Unit> AttachmentClickedCommand { get; }

    public DeviceUpdateDetailsViewModel(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor, IFileManager fileManager,
        INetworkActionExecutor networkActionExecutor, IEntityUpdateFileManager entityUpdateFileManager, IAnalyticsManager analyticsManager,
        IEventBus eventBus, INetworkStatusMonitor networkStatusMonitor) : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.entityUpdateFileManager = entityUpdateFileManager ?? throw new ArgumentNullException(nameof(entityUpdateFileManager));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));

        AttachmentClickedCommand = LockableReactiveCommand.CreateFromTask<BaseUpdateListModel.AttachmentModel>(
            FuncDecorator.SynchronizedTaskNoWait(new Func<BaseUpdateListModel.AttachmentModel, CancellationToken, Task>(DoDisplayAttachmentAsync)));
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        deviceUpdateId = parameter.DeviceUpdateId;
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        return dataActionExecutor.Run(GetDeviceUpdateDetailsAsync, ct);
    }

    private async Task DoDisplayAttachmentAsync(BaseUpdateListModel.AttachmentModel model, CancellationToken ct)
    {
        await analyticsManager.Add(GetType(), "DeviceUpdateDetailsDisplayAttachment");

        if (model.FileMetaData.IsImage)
        {
            // The index is the clicked attachment's position in the ordered image list, so the
            // viewer opens on that image and can page through the others.
            var images = Model.OrderedImageAttachments;
            var index = images.IndexOf(model);
            await entityUpdateFileManager.DisplayImages(images, index, ct);
        }
        else
        {
            await entityUpdateFileManager.DisplayFile(model, ct);
        }
    }

    private async Task GetDeviceUpdateDetailsAsync(DataContext dc, CancellationToken ct)
    {
        // The entities are loaded without change tracking, as a read-only snapshot. An id with no
        // matching row throws instead of producing an empty model.
        var deviceUpdate = await dc.Set<DeviceUpdate>()
            .Include(it => it.Device)
            .Include(it => it.CreatedBy)
            .Include(it => it.Files)
            .ThenInclude(it => it.MetaData)
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.Id == deviceUpdateId, ct)
            ?? throw new InvalidOperationException("deviceUpdate" + " == null");

        Model = new DeviceUpdateDetailsModel
        {
            Comment = deviceUpdate.Description,
            CreatedByName = deviceUpdate.CreatedBy?.FullName ?? AppResources.NotAvailable,
            CreationDate = deviceUpdate.Created,
            Attachments = []
        };
        // Files without metadata are skipped, because the image check, the digest and the sort key
        // all come from it. Whether a thumbnail is present is checked on disk by digest. The
        // newest files come first, and files with the same LastModified are ordered by name, so
        // "a.jpg" comes before "b.jpg".
        Model.Attachments.AddRange(deviceUpdate.Files
            .Where(updateFile => updateFile.MetaData is not null)
            .Select(updateFile => new BaseUpdateListModel.AttachmentModel
            {
                UpdateEntityType = UpdateEntityType.Device,
                Id = updateFile.Id,
                EntitySyncId = deviceUpdate.Device.SyncId,
                UpdateSyncId = deviceUpdate.SyncId,
                UpdateFileSyncId = updateFile.SyncId,
                FileMetaData = updateFile.MetaData!,
                FileName = updateFile.FileName,
                IsThumbnailDownloaded = FileManager.Exists(FileManagerType.Thumbnail, updateFile.MetaData!.Digest)
            })
            .OrderByDescending(it => it.FileMetaData.LastModified)
            .ThenBy(it => it.FileName)
        );
        // The sync ids of the device and the update address the files on the server, so without
        // either one, or without a ready server connection, only the local data is shown.
        if (deviceUpdate.Device.SyncId.HasValue is false ||
            deviceUpdate.SyncId.HasValue is false ||
            networkStatusMonitor.IsServerConnectionReady() is false ||
            downloadCancellationTokenSource is not null)
        {
            return;
        }

        downloadCancellationTokenSource = new();
        // The linked token lets either the caller's token or this view model's own source stop the
        // downloads.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, downloadCancellationTokenSource.Token);
        // Only attachments that lack a local thumbnail and have a file sync id get a download
        // action. If every thumbnail is present, the batch is skipped.
        var downloadActions = Model.Attachments
            .Where(it => it.IsThumbnailDownloaded is false && it.UpdateFileSyncId.HasValue)
            .Select(attachmentModel => new DownloadDeviceUpdateFile(FileManager,
                deviceUpdate.Device.SyncId!.Value,
                deviceUpdate.SyncId!.Value,
                attachmentModel.UpdateFileSyncId!.Value,
                attachmentModel.FileMetaData.Digest,
                FileManagerType.Thumbnail,
                NetworkActionType.NonInteractive))
            .ToArray();
        if (downloadActions.Length > 0)
        {
            await networkActionExecutor.Batch(downloadActions, 3, DownloadActionCompleted, cts.Token);
        }
        // Clearing the source once the batch returns lets a later load start downloads again.
        CancelAndDisposeDownloadToken();
    }

    private void DownloadActionCompleted(INetworkAction downloadAction)
    {
        // Completion callbacks for other kinds of network action are ignored.
        if (downloadAction is not DownloadDeviceUpdateFile action)
        {
            return;
        }
        // The completed download is matched to its attachment by file sync id. If nothing matches,
        // no attachment changes.
        var attachment = Model.Attachments.FirstOrDefault(it => it.UpdateFileSyncId.HasValue && it.UpdateFileSyncId.Value == action.UpdateFileId);
        if (attachment is null)
        {
            return;
        }
        attachment.IsThumbnailDownloaded = true;
    }

    private void CancelAndDisposeDownloadToken()
    {
        // When there is no source, or it has already been cancelled, the method returns and leaves
        // the field as it is.
        if (downloadCancellationTokenSource is null || downloadCancellationTokenSource.IsCancellationRequested)
        {
            return;
        }
        downloadCancellationTokenSource.Cancel();
        downloadCancellationTokenSource.Dispose();
        downloadCancellationTokenSource = null;
    }
}
