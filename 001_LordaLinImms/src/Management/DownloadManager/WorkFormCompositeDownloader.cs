/*
 * Runs the PDF work-form downloader and then the native one, both built in the constructor around
 * the same download manager, configuration and progress reporter. Each stage only turns records
 * into jobs and adds them to the manager. After each stage the method awaits the manager's
 * WhenQueueIsEmptyOrBlockedWithoutRecoveryBackoff before moving on, so native jobs are queued only
 * once that wait for the PDF jobs has returned. The total elapsed time for both stages is logged
 * at the end.
 */
using System.Diagnostics;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Management.DownloadManager;

public sealed class WorkFormCompositeDownloader
{
    private IProgress<ProgressUpdate>? ptp;
    private readonly ILogger logger;
    private readonly IDownloadManager downloadManager;
    private readonly WorkFormPdfDownloader workFormPdfDownloader;
    private readonly WorkFormNativeDownloader workFormNativeDownloader;

    public WorkFormCompositeDownloader(
        IDownloadManager downloadManager,
        WorkFormDownloaderConfiguration configuration,
        IProgress<ProgressUpdate>? progress)
    {
        // Progress may be null; every report goes through a null-conditional call, so a null
        // reporter only silences progress.
        ptp = progress;
        logger = Logging.GetLogger<WorkFormCompositeDownloader>();
        // Configuration is not checked here, but the base constructor of each inner downloader
        // throws ArgumentNullException for a null configuration.
        this.downloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
        workFormPdfDownloader = new WorkFormPdfDownloader(downloadManager, configuration, this.ptp);
        workFormNativeDownloader = new WorkFormNativeDownloader(downloadManager, configuration, this.ptp);
    }

    public async Task DownloadAsync(CancellationToken ct = default)
    {
        Stopwatch totalWatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", nameof(WorkFormCompositeDownloader));
        await workFormPdfDownloader.DownloadAsync(ct);
        logger.LogInformation("Downloading PDF Work Forms");
        // The PDF stage has already queued its jobs by now, so this message covers the wait below
        // while the manager works on them.
        ptp?.Report(new ProgressUpdate { Message = AppResources.DownloadingPDFWorkForms });
        await downloadManager.WhenQueueIsEmptyOrBlockedWithoutRecoveryBackoff(ct);

        await workFormNativeDownloader.DownloadAsync(ct);
        logger.LogInformation("Downloading Native Work Forms");
        ptp?.Report(new ProgressUpdate { Message = AppResources.DownloadingNativeWorkForms });
        // A cancelled token is passed to both waits and both stages, so cancellation can stop the
        // run between or inside stages.
        await downloadManager.WhenQueueIsEmptyOrBlockedWithoutRecoveryBackoff(ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", nameof(WorkFormCompositeDownloader), totalWatch.Elapsed);
    }
}
