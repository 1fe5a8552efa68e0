/*
 * Downloads drawings and PDF work forms for chosen system devices, then waits for the download
 * queue to drain while reporting progress. DownloadAsync gets a data context through the data
 * action executor, loads enabled, named system devices whose SyncId is in the given set, and first
 * runs an interactive authentication test. If the test fails it logs and stops, and while the test
 * runs a user-authenticated handler can start a new run. Each device then gets a drawings batch
 * and a work-form batch, and queue changes become "done / total" progress messages. The instance
 * subscribes to the event bus in its constructor, and Dispose unsubscribes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.ViewModels;

using Microsoft.Extensions.Logging;


namespace LordaLin.Imms.Utilities;

public sealed class FilesDownloadManager : IDisposable
{
    private readonly ILogger logger = Logging.GetLogger(typeof(FilesDownloadManager));

    private readonly INetworkActionMonitor networkActionMonitor;
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly IDownloadManager downloadManager;
    private readonly IFileManager fileManager;
    private readonly IDrawingManager drawingManager;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IEventBus eventBus;

    private readonly ISet<long> systemIds;
    private readonly IProgress<ProgressUpdate> progress;

    /// <summary>
    /// Pending job count captured when waiting begins; the base of the progress fraction.
    /// </summary>
    private int totalDownloads;


    public FilesDownloadManager(
        INetworkActionMonitor networkActionMonitor,
        INetworkActionExecutor networkActionExecutor,
        IDownloadManager downloadManager,
        IFileManager fileManager,
        IDrawingManager drawingManager,
        IDataActionExecutor dataActionExecutor,
        IEventBus eventBus,
        ISet<long> systemIds,
        IProgress<ProgressUpdate> progress)
    {
        this.networkActionMonitor = networkActionMonitor ?? throw new ArgumentNullException(nameof(networkActionMonitor));
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.downloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.systemIds = systemIds ?? throw new ArgumentNullException(nameof(systemIds));
        this.progress = progress ?? throw new ArgumentNullException(nameof(progress));

        // Needed so OnReAuthenticationCanceled receives bus events; Dispose reverses it.
        eventBus.Subscribe(this);
    }


    public void Dispose()
    {
        eventBus.Unsubscribe(this);
    }

    public Task DownloadAsync(CancellationToken ct = default) =>
        dataActionExecutor.Run(DoDownloadAsync, ct);

    private async Task DoDownloadAsync(DataContext dc, CancellationToken ct)
    {
        var systemDevices = await GetSystemDevicesAsync(dc, ct);
        // With no matching devices there is nothing to download, so the authentication test is
        // skipped.
        if (!systemDevices.Any()) return;

        // The handler stays attached only while the authentication test runs and is detached on
        // each exit path below.
        networkActionMonitor.AddEventHandler(UserAuthenticated);
        try
        {
            await networkActionExecutor.Run(async (ImmsClient client, CancellationToken token) =>
            {
                return await client.Authentication.Test(token);
            }, NetworkActionType.Interactive, ct);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            networkActionMonitor.RemoveEventHandler(UserAuthenticated);
            logger.LogError(e, "Failed to download files");
            return;
        }
        catch (OperationCanceledException)
        {
            networkActionMonitor.RemoveEventHandler(UserAuthenticated);
            throw;
        }

        networkActionMonitor.RemoveEventHandler(UserAuthenticated);

        foreach (var device in systemDevices)
        {
            progress?.Report(new() { Message = $"{AppResources.LoadingColon} {device.ResolveName} {AppResources.Drawings}" });
            // SyncId is non-null here because the device query requires SyncId.HasValue.
            await new BatchDrawingsDataAction(drawingManager, downloadManager) { ParentId = device.SyncId!.Value }.Execute(dc, ct);
            progress?.Report(new() { Message = $"{AppResources.LoadingColon} {device.ResolveName} {AppResources.PDFWorkForms}" });
            await new BatchWorkFormPdfDataAction(fileManager, downloadManager, device.SyncId!.Value).Execute(dc, ct);
        }

        // When the download service is not running, the method returns right after queueing,
        // without waiting or reporting counts.
        if (downloadManager.State == ServiceState.Running)
        {
            totalDownloads = downloadManager.PendingJobsCount;
            downloadManager.QueueChanged += OnQueueChanged;
            await downloadManager.WhenQueueIsEmpty(ct);
            downloadManager.QueueChanged -= OnQueueChanged;
        }
    }

    private async Task<ICollection<Device>> GetSystemDevicesAsync(DbContext dc, CancellationToken ct)
    {
        // Devices are joined to their type to filter by DeviceClass; every condition must hold, so
        // an empty systemIds set yields no devices.
        return await dc.Set<Device>()
            .Join(dc.Set<DeviceType>(), device => device.TypeId, deviceType => deviceType.Id, (device, deviceType) => new { Device = device, deviceType.DeviceClass })
            .Where(device => device.DeviceClass == DeviceClass.System
                && !string.IsNullOrEmpty(device.Device.Name)
                && !device.Device.Disabled
                && device.Device.SyncId.HasValue
                && systemIds.Contains(device.Device.SyncId!.Value))
            .Select(it => it.Device)
            .ToListAsync(ct);
    }

    private void UserAuthenticated(object? sender, EventArgs eventArgs)
    {
        // Starts a fresh download run without awaiting it, so the event handler returns at once.
        DownloadAsync().RunAndForget();
    }

    private void OnQueueChanged(object? sender, EventArgs e)
    {
        // Example: with totalDownloads 10 and 7 jobs still pending, the message reads 3 / 10.
        progress?.Report(new() { Message = $"{AppResources.DownloadingFile} {totalDownloads - downloadManager.PendingJobsCount} / {totalDownloads}" });
    }

    [Subscribe]
    private void OnReAuthenticationCanceled(ReAuthenticationCanceledEvent @event)
    {
        // Once re-authentication is canceled, the handler is removed so no new download run is
        // started by it.
        networkActionMonitor.RemoveEventHandler(UserAuthenticated);
    }
}
