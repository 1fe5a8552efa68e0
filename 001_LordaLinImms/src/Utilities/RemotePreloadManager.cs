/*
 * Runs a preload job on a remote preload server over HTTP. PreloadAsync starts a job unless the
 * session is already preloading, polls until the session stage is ready, then unpacks a SQL
 * difference file or a full database into the target folder. The job id and token are stored on
 * the user session, so DownloadFilesAsync and CancelAsync can later reuse them to fetch the files
 * archive or delete the job. Each public call creates and disposes its own HttpClient, which the
 * private helpers share through RemotePreloadModel.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.ViewModels;
using Newtonsoft.Json.Linq;

namespace LordaLin.Imms.Utilities;

public sealed class RemotePreloadManager : IRemotePreloadManager
{
    private static readonly bool AllowRebuildForSustainmentUsers;

    private readonly ILogger logger = Logging.GetLogger<RemotePreloadManager>();
    private readonly IPreloadTokenProvider tokenProvider;

    public RemotePreloadManager(IPreloadTokenProvider tokenProvider)
    {
        this.tokenProvider = tokenProvider ?? throw new ArgumentNullException(nameof(tokenProvider));
    }

    public async Task<RemotePreloadManagerResult> PreloadAsync(RemotePreloadConfiguration configuration, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(configuration, nameof(configuration));
        if (configuration.UserSession == null) throw new ArgumentException(nameof(RemotePreloadConfiguration.UserSession));
        if (configuration.UserSession.PreloadServerUri == null) throw new ArgumentException(nameof(configuration.UserSession.PreloadServerUri));
        if (string.IsNullOrWhiteSpace(configuration.Path)) throw new ArgumentException(nameof(configuration.Path));
        // A new job needs the contract selection. When the session is already preloading, the
        // stored job is resumed, so the selection may be null.
        if (!configuration.UserSession.IsPreloadingData && configuration.AllSelectedContractIds == null) throw new ArgumentException(nameof(configuration.AllSelectedContractIds));
        ct.ThrowIfCancellationRequested();

        var userSession = configuration.UserSession;
        // Disposed when this method returns, so every helper call that uses it must be awaited
        // before then.
        using var httpClient = NewPreloadClient(userSession.PreloadServerUri);

        logger.LogInformation("Using preload server {PreloadServerUri}", userSession.PreloadServerUri);
        configuration.Progress?.Report(AppResources.ConnectionToSessionPreloadServer, AppResources.PleaseDoNotCloseTheAppOrLockTheDeviceBeforeSyncingCompletes);

        // A full rebuild is requested only when the static switch is set and the preload is by
        // assignment. It also skips the SQL difference attempt and enables artifact deletion
        // below.
        var rebuildAll = AllowRebuildForSustainmentUsers && configuration.PreloadOptionType == PreloadOptionType.ByAssignment;

        #region Start preload job

        // Skipped for a session that is already preloading, so a repeated call resumes the stored
        // job instead of starting a second one.
        if (!userSession.IsPreloadingData)
        {
            // The token is built for the main server address (userSession.Uri), not for the
            // preload server it is sent to.
            var preloadToken = await tokenProvider.GetPreloadTokenAsync(userSession.Uri, userSession.UserId, userSession.AuthenticationProviderId, ct);
            var schemaVersion = ImmsClient.SchemaVersion;
            // Drops everything from the first hyphen onward; for example "5.2-beta" is sent as
            // "5.2", and a version without a hyphen is sent unchanged.
            var schemaVersionCutoffIndex = schemaVersion.IndexOf('-');
            if (schemaVersionCutoffIndex != -1)
            {
                schemaVersion = schemaVersion[..schemaVersionCutoffIndex];
            }

            var obj = new JObject
            {
                {"serverUri", userSession.Uri},
                {"version", schemaVersion},
                {"token", preloadToken},
                {"sessionUuid", userSession.Id.ToString()},
                {"preloadType", configuration.PreloadOptionType.ToString()},
                {"preloadSubType", configuration.PreloadOptionSubType.ToString()},
                {"skipFiles", !configuration.IncludeFiles},
                {"rebuildAll", rebuildAll}
            };
            // Each contract list is added only when it has entries, so a null set and an empty set
            // both leave the key out of the request.
            if (configuration.AllSelectedContractIds is {Count: > 0})
            {
                obj["contracts"] = JArray.FromObject(configuration.AllSelectedContractIds);
            }

            if (configuration.ContractIdsToLoad is {Count: > 0})
            {
                obj["contractsToLoad"] = JArray.FromObject(configuration.ContractIdsToLoad);
            }

            if (configuration.ContractIdsToDelete is {Count: > 0})
            {
                obj["contractsToDelete"] = JArray.FromObject(configuration.ContractIdsToDelete);
            }

            // A non-success status throws here, before any job data is saved on the session.
            var res = await httpClient.PutAsync("api/v1/preload/jobs", new StringContent(obj.ToString(), Encoding.UTF8, "application/json"), ct);
            res.EnsureSuccessStatusCode();
            // Storing the job id and token on the session lets later calls wait on, download from
            // or cancel this same job.
            userSession.RemotePreloadData = new()
            {
                PreloadJobId = (await res.Content.ReadAsStringAsync(ct)).Trim('"'),
                PreloadToken = preloadToken
            };
            configuration.Progress?.Report(AppResources.WaitingForSessionPreloadToStart);
        }

        #endregion

        #region Wait for session preload

        // Reached both for a new job and when resuming; a session marked as preloading but without
        // stored job data cannot be waited on.
        if (userSession.RemotePreloadData is not {} remotePreloadData)
        {
            throw new InvalidOperationException(nameof(remotePreloadData));
        }

        var remotePreloadModel = new RemotePreloadModel
        {
            HttpClient = httpClient,
            Path = configuration.Path,
            JobId = remotePreloadData.PreloadJobId,
            Token = remotePreloadData.PreloadToken,
            Progress = configuration.Progress,
            DownloadStart = DateTime.Now
        };
        try
        {
            // WaitForPreloadStageAsync either returns the requested stage or throws, so its
            // exceptions are what end a failed wait.
            if (await WaitForPreloadStageAsync(remotePreloadModel, PreloadStage.Session, ct) < PreloadStage.Session) throw new IOException("Session preload failed");
        }
        catch when (ct.IsCancellationRequested)
        {
            // CancelAsync is started without ct because ct is already cancelled and would abort
            // the delete request at once; the original exception is then rethrown.
            _ = CancelAsync(userSession.PreloadServerUri, remotePreloadData).RunAndForget();
            throw;
        }

        #endregion

        #region Download database (or SQL difference file)

        RemotePreloadManagerResult? result = null;

        // The smaller difference file is tried only for an existing system without a full rebuild;
        // any exception from the attempt is logged and does not stop the fallback.
        if (!configuration.IsNewSystemPreload && !rebuildAll)
        {
            try
            {
                result = await DownloadAndExtractArtifactAsync(remotePreloadModel, ArtifactType.SqlDiff, ct);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Job[{JobId}]: Error downloading SQL difference file", remotePreloadData.PreloadJobId);
            }
        }

        // result is null when the difference step was skipped or threw, and Success is false when
        // it failed; both cases download the full database.
        if (result?.Success != true)
        {
            // A failed database download is not thrown but returned with Success false, for the
            // caller to check.
            result = await DownloadAndExtractArtifactAsync(remotePreloadModel, ArtifactType.Database, ct);
        }

        #endregion

        // Server artifacts are deleted only after a full rebuild that excludes files; a failure is
        // only logged and leaves the returned result unchanged.
        if (rebuildAll && !configuration.IncludeFiles)
        {
            try
            {
                await DeleteArtifactsAsync(remotePreloadModel, ct);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Job[{JobId}]: Error deleting artifacts on the server", remotePreloadData.PreloadJobId);
            }
        }

        return result;
    }

    /// <summary>
    /// Resumes a job from stored RemotePreloadData: it waits for the Files stage, then unpacks the
    /// files archive into the session's path. It throws IOException when that step returns Success
    /// false, and reports no progress.
    /// </summary>
    public async Task DownloadFilesAsync(UserSession userSession, RemotePreloadData remotePreloadData, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(userSession, nameof(userSession));
        ArgumentNullException.ThrowIfNull(userSession.PreloadServerUri, nameof(userSession.PreloadServerUri));
        ArgumentException.ThrowIfNullOrWhiteSpace(userSession.Path, nameof(userSession.Path));
        ArgumentNullException.ThrowIfNull(remotePreloadData, nameof(remotePreloadData));
        ct.ThrowIfCancellationRequested();

        using var httpClient = NewPreloadClient(userSession.PreloadServerUri);

        #region Wait for files preload

        var remotePreloadModel = new RemotePreloadModel
        {
            HttpClient = httpClient,
            Path = userSession.Path,
            JobId = remotePreloadData.PreloadJobId,
            Token = remotePreloadData.PreloadToken,
            Progress = null,
            DownloadStart = DateTime.Now
        };
        try
        {
            if (await WaitForPreloadStageAsync(remotePreloadModel, PreloadStage.Files, ct) < PreloadStage.Files) throw new IOException("File preload failed");
        }
        catch when (ct.IsCancellationRequested)
        {
            _ = CancelAsync(userSession.PreloadServerUri, remotePreloadData).RunAndForget();
            throw;
        }

        #endregion

        var filesResult = await DownloadAndExtractArtifactAsync(remotePreloadModel, ArtifactType.FilesArchive, ct);
        if (!filesResult.Success) throw new IOException("File download failed");
    }

    public async Task CancelAsync(Uri preloadServerUri, RemotePreloadData remotePreloadData, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(preloadServerUri, nameof(preloadServerUri));
        ArgumentNullException.ThrowIfNull(remotePreloadData, nameof(remotePreloadData));
        ct.ThrowIfCancellationRequested();

        using var httpClient = NewPreloadClient(preloadServerUri);

        logger.LogInformation("Job[{JobId}]: Canceling preload ...", remotePreloadData.PreloadJobId);
        // Removes the job on the preload server; as with every job request here, the token travels
        // in the query string.
        var res = await httpClient.DeleteAsync($"api/v1/preload/job/{remotePreloadData.PreloadJobId}?token={remotePreloadData.PreloadToken}", ct);
        res.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Parsed from the job's "status" field through Newtonsoft's enum conversion; Completed ends
    /// any wait, while Canceled and Failed throw.
    /// </summary>
    private enum PreloadJobStatus
    {
        Queued,
        Running,
        Completed,
        Canceled,
        Failed
    }

    /// <summary>
    /// Declaration order matters: a reported stage at or beyond the requested one counts as
    /// reached, so Files also satisfies a wait for Session.
    /// </summary>
    private enum PreloadStage
    {
        Unknown,
        Session,
        Files
    }

    /// <summary>
    /// Polls the job every five seconds and returns the requested stage once the job has completed
    /// or reached it. Canceled throws OperationCanceledException, and Failed logs the server's
    /// exception text and throws IOException. A missing "status" throws, while a missing "stage"
    /// counts as Unknown.
    /// </summary>
    private async Task<PreloadStage> WaitForPreloadStageAsync(RemotePreloadModel model, PreloadStage stage, CancellationToken ct)
    {
        logger.LogInformation("Job[{JobId}]: Waiting for {Stage} preload to start ...", model.JobId, stage);
        var messageBuffer = null as string;
        while (true)
        {
            ct.ThrowIfCancellationRequested();
            var obj = JObject.Parse(await model.HttpClient.GetStringAsync($"api/v1/preload/job/{model.JobId}?token={model.Token}", ct));
            var status = (obj["status"] ?? throw new IOException($"{stage} preload status missing")).ToObject<PreloadJobStatus>();
            var stageCurrent = obj["stage"]?.ToObject<PreloadStage>() ?? PreloadStage.Unknown;
            // Completed is checked first, so a finished job returns even when it reports no stage.
            if (status == PreloadJobStatus.Completed || stageCurrent >= stage) break;
            if (status == PreloadJobStatus.Canceled) throw new OperationCanceledException($"{stage} preload canceled");
            if (status == PreloadJobStatus.Failed)
            {
                var exMessage = obj["exception"]?.Value<string>();
                if (!string.IsNullOrEmpty(exMessage)) logger.LogError("Job[{JobId}]: {Message}", model.JobId, exMessage);
                throw new IOException($"{stage} preload failed");
            }

            var message = obj["message"]?.Value<string>();
            // Prefers the server's message, else a generic text while Running, else the last shown
            // one; a Queued job without a message keeps the previous text.
            message = !string.IsNullOrEmpty(message) ? message : status == PreloadJobStatus.Running ? AppResources.PreloadingSession : messageBuffer;
            // Only changed messages are logged and reported, so identical polls add nothing to the
            // log or progress.
            if (messageBuffer != message)
            {
                messageBuffer = message;
                logger.LogInformation("Job[{JobId}]: {Message}", model.JobId, message);
                model.Progress?.Report(message);
            }
            
            // A cancelled ct ends the delay with an exception, which reaches the caller's
            // cancellation handler.
            await Task.Delay(TimeSpan.FromSeconds(5), ct);
        }
        return stage;
    }

    /// <summary>
    /// Streams the artifact into a zip named after the job inside the target folder, extracts it
    /// there and deletes the zip. Download and extraction errors are logged and returned as Success
    /// false rather than thrown.
    /// </summary>
    private async Task<RemotePreloadManagerResult> DownloadAndExtractArtifactAsync(RemotePreloadModel model, ArtifactType type, CancellationToken ct)
    {
        logger.LogInformation("Job[{JobId}]: Downloading {Artifact} ...", model.JobId, type);
        model.Progress?.Report(AppResources.DownloadingPreloadedSession);
        var artifact = Path.Combine(model.Path, $"{model.JobId}.zip");
        try
        {
            // The artifact type is sent as its integer value.
            await using var readStream = await model.HttpClient.GetStreamAsync($"api/v1/preload/job/{model.JobId}/artifact?token={model.Token}&type={(int) type}", ct);
            await using var writeStream = File.OpenWrite(artifact);
            await readStream.SafeCopyToAsync(writeStream, ct);
        }
        catch (Exception e)
        {
            // Removes a partial download; cancellation is caught here too, so it yields Success
            // false instead of an exception.
            File.Delete(artifact);
            logger.LogError(e, "Job[{JobId}]: Error downloading {Artifact}", model.JobId, type);
            return new()
            {
                Success = false,
                JobId = model.JobId,
                Type = type
            };
        }

        // Elapsed time runs from DownloadStart, set when the model was built, so in PreloadAsync
        // it includes the stage wait and any failed difference attempt.
        logger.LogInformation("Job[{JobId}]: Downloaded {Artifact} in {TimeSpan:h\\:mm\\:ss}s, download size {Length:#,##0} bytes", model.JobId, type, DateTime.Now - model.DownloadStart, new FileInfo(artifact).Length);
        var success = true;
        try
        {
            // Existing files in the target folder are overwritten.
            ZipFile.ExtractToDirectory(artifact, model.Path, true);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Job[{JobId}]: {Artifact} extraction failed", model.JobId, type);
            success = false;
        }
        finally
        {
            // The zip is removed whether extraction succeeds or fails.
            File.Delete(artifact);
        }

        return new()
        {
            Success = success,
            JobId = model.JobId,
            Type = type
        };
    }

    private async Task DeleteArtifactsAsync(RemotePreloadModel model, CancellationToken ct)
    {
        logger.LogInformation("Job[{JobId}]: Deleting artifacts ...", model.JobId);
        // A non-success status throws; PreloadAsync logs that and keeps its result.
        var res = await model.HttpClient.DeleteAsync($"api/v1/preload/job/{model.JobId}/artifacts?token={model.Token}", ct);
        res.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Each client gets a fresh handler that decompresses every supported encoding, wrapped in the
    /// retry handler. Its base address lets the relative job paths resolve against the preload
    /// server.
    /// </summary>
    private static HttpClient NewPreloadClient(Uri preloadServerUri)
    {
        return new(new HttpRetryHandler(new HttpClientHandler {AutomaticDecompression = DecompressionMethods.All}))
        {
            BaseAddress = preloadServerUri
        };
    }
}
