/*
 * Applies a finished remote preload to the current user session's SQLite database. Process
 * dispatches on the result's artifact type: a Database result swaps in a downloaded imms.sqlite,
 * while a SqlDiff result copies the checkpoint database into place and replays a downloaded SQL
 * script onto it. Both paths stop the session-scoped services, close the data context, move the
 * live database to a temporary file and restore it from there when a step fails. They then resume
 * the context and restart services only when a usable database is in place. The downloaded files
 * must already be under path when Process is called.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Each dependency is required and checked on construction; displayErrorAction is optional and runs
/// when the preload failed or the SQL script could not be applied.
/// </summary>
public class RemotePreloadManagerResultProcessor(
    RemotePreloadManagerResult result,
    string path,
    IHasUserSession hasUserSession,
    IServiceProvider serviceProvider,
    IDataContextManager dataContextManager,
    IDataActionExecutor dataActionExecutor,
    IUserLocationManager userLocationManager,
    Action? displayErrorAction = null)
{
    private readonly RemotePreloadManagerResult result = result ?? throw new ArgumentNullException(nameof(result));
    /// <summary>
    /// A null, empty or whitespace path is rejected with ArgumentNullException, since both
    /// processing paths search and later delete this folder.
    /// </summary>
    private readonly string path = string.IsNullOrWhiteSpace(path) ? throw new ArgumentNullException(nameof(path)) : path;
    private readonly IHasUserSession hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    private readonly IServiceProvider serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
    private readonly IDataContextManager dataContextManager = dataContextManager ?? throw new ArgumentNullException(nameof(dataContextManager));
    private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    private readonly IUserLocationManager userLocationManager = userLocationManager ?? throw new ArgumentNullException(nameof(userLocationManager));
    private readonly Action? displayErrorAction = displayErrorAction;
    private readonly ILogger logger = Logging.GetLogger<RemotePreloadManagerResultProcessor>();
    
    /// <summary>
    /// An unsuccessful result only triggers the error action and returns, so no files are touched
    /// and no location update is sent. FilesArchive, or any other type, throws
    /// ArgumentOutOfRangeException before any work is done.
    /// </summary>
    public async Task Process(IProgress<ProgressUpdate>? progress = null, CancellationToken ct = default)
    {
        if (!result.Success)
        {
            displayErrorAction?.Invoke();
            return;
        }
        
        switch (result.Type)
        {
            case ArtifactType.Database:
            {
                await DoProcessDatabaseResultAsync(progress, ct);
                break;
            }
            case ArtifactType.SqlDiff:
            {
                await DoProcessSqlFileResultAsync(progress, ct);
                break;
            }
            default:
                throw new ArgumentOutOfRangeException(nameof(result.Type));
        }
        
        // Fire and forget - doesn't block return or throw on error
        userLocationManager.UpdateUserLocationPull(CancellationToken.None).RunAndForget(false);
    }

    /// <summary>
    /// The checkpoint database, not the live one, is the base the script replays onto; the live
    /// file stays in the temporary location as the fallback.
    /// </summary>
    private async Task DoProcessSqlFileResultAsync(IProgress<ProgressUpdate>? progress, CancellationToken ct)
    {
        // download the sql file from the server
        // the downloaded file path is path + JobId + .sql
        // get a connection to the session database, detach it from service monitoring etc
        // setup a transaction, run the sql file, commit the transaction
        // recycle the connection to the session database, reattach it to service monitoring etc
        // There may be server-generated keys in the sql file, which are generated from the merge logic of the server,
        // eg
        // Update [Sr] Set [SrId] = 3204 Where [LastUpdated] = '2025-10-31 05:57:46.1119281+00:00' and [MessageHeaderId] = 9989449 and [MessageType] = 17
        // just reapply the sql file to the session database at the client end. We cannot work out which entities are locally generated,
        // and there is no need to.
        
        string sqlFilePath = Directory.GetFiles(path, $"{result.JobId}.sql", SearchOption.AllDirectories).FirstOrDefault();
        // With no matching script the method returns before stopping any service, and the download
        // folder is left in place.
        if (string.IsNullOrWhiteSpace(sqlFilePath) || !File.Exists(sqlFilePath)) return;
        
        var userSession = hasUserSession.UserSession;
        var temporaryDatabasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        var databasePath = Path.Combine(userSession.Path, "imms.sqlite");
        var checkpointDatabasePath = Path.Combine(userSession.Path, "checkpoint.sqlite");

        // These flags drive recovery: databaseReadyForRestart starts true because nothing has
        // moved yet, turns false once the live database has left its location, and turns true
        // again only when a usable file sits at databasePath. Services are restarted in finally
        // only if they were stopped and that flag is true.
        var servicesStopped = false;
        var originalDatabaseMoved = false;
        var databaseReadyForRestart = true;

        try
        {
            await StopServicesAsync(ct);
            servicesStopped = true;

            // Detach context from the in-use database
            await dataContextManager.Close(ct);

            // Add a brief delay to allow file handles to be fully released
            await Task.Delay(500, ct);

            // Move current session DB aside
            try
            {
                // Ensure the temp directory exists
                if (!Directory.Exists(Path.GetTempPath()))
                {
                    Directory.CreateDirectory(Path.GetTempPath());
                }

                var moveSucceeded = await FileExtensions.SafeMoveWithRetryAsync(databasePath, temporaryDatabasePath, ct: ct);
                if (!moveSucceeded)
                {
                    // If the move failed, services may restart only when the original file is
                    // still at its location.
                    databaseReadyForRestart = File.Exists(databasePath);
                    throw new IOException("Failed to move database to temporary location: " + temporaryDatabasePath);
                }

                originalDatabaseMoved = true;
                databaseReadyForRestart = false;

                // Copy the checkpoint DB to the session DB location
                File.Copy(checkpointDatabasePath, databasePath, true);
            }
            catch (Exception e)
            {
                try
                {
                    // Try to restore the database if the process failed
                    FileExtensions.SafeDelete(databasePath);
                    if (File.Exists(temporaryDatabasePath))
                    {
                        // Recovery uses CancellationToken.None so a cancelled run still moves the
                        // original back; a failed restore leaves databaseReadyForRestart false for
                        // the outer catch to try again.
                        var restoreSucceeded = await FileExtensions.SafeMoveWithRetryAsync(temporaryDatabasePath, databasePath, ct: CancellationToken.None);
                        databaseReadyForRestart = restoreSucceeded;
                        if (!restoreSucceeded)
                        {
                            logger.LogError("Failed to restore database from temporary location after error");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures during recovery are only logged so that the original exception is
                    // the one rethrown below.
                    logger.LogWarning(ex, "** Ignorable error **");
                }
                
                logger.LogError(e, "SqlFile processing error");
                throw;
            }

            // Set from inside the lambda, because the script's exceptions are caught there and
            // never reach dataActionExecutor.Run.
            var errorProcessingSqliteFile = false;

            dataContextManager.Resume();

            progress?.Report(new ProgressUpdate { Message = AppResources.ProcessingDifferenceFile });
            await dataActionExecutor.Run(async (dc, ct) =>
                {
                    await dc.ExecuteSqlRawAsync("PRAGMA foreign_keys = off", ct);
                    var tx = await dc.BeginTransactionAsync(ct);
                    try
                    {
                        // Declared outside the loop so the catch can log the failing line both as
                        // read and as executed.
                        var executedCommand = string.Empty;
                        var originalCommand = string.Empty;
                        try
                        {
                            // File.ReadLines streams the script one line at a time and each line
                            // runs as one statement, so a statement must fit on a single line;
                            // line breaks inside data arrive encoded and PreProcessCommand
                            // restores them.
                            foreach (var command in File.ReadLines(sqlFilePath))
                            {
                                originalCommand = command;
                                executedCommand = PreProcessCommand(command);
                                await dc.ExecuteSqlRawAsync(executedCommand, ct);
                            }

                            await tx.CommitAsync(ct);
                            await dc.ExecuteSqlRawAsync("PRAGMA foreign_keys = on", ct);
                        }
                        catch (Exception e)
                        {
                            // Rolling back leaves the checkpoint copy unchanged; the flag then
                            // routes to the restore block below instead of throwing.
                            await tx.RollbackAsync(ct);
                            logger.LogError(e, "Error processing difference file: {Message}, command: {Command}, original command: {OriginalCommand}", e.Message, executedCommand, originalCommand);
                            errorProcessingSqliteFile = true;
                        }
                    }
                    finally
                    {
                        await tx.DisposeAsync();
                    }
                }, ct);

            // close the session database to complete any handles.
            await dataContextManager.Close(ct);
            
            // On a script error the original database comes back from the temporary file and no
            // exception is raised, so Process still goes on to the location update.
            if (errorProcessingSqliteFile)
            {
                // Restore the database to a working condition
                try
                {
                    displayErrorAction?.Invoke();
                    FileExtensions.SafeDelete(databasePath);
                    if (File.Exists(temporaryDatabasePath))
                    {
                        var restoreSucceeded = await FileExtensions.SafeMoveWithRetryAsync(temporaryDatabasePath, databasePath, ct: CancellationToken.None);
                        databaseReadyForRestart = restoreSucceeded;
                        if (!restoreSucceeded)
                        {
                            logger.LogError("Failed to restore database from temporary location in error recovery");
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "** Ignorable error **");
                }
            }
            
            // copy the good database to the checkpoint location
            File.Copy(databasePath, checkpointDatabasePath, true);
            // The copy above makes whatever is now at databasePath, the replayed database or the
            // restored original, the new checkpoint; a missing file makes File.Copy throw before
            // this flag is set.
            databaseReadyForRestart = true;

            // delete the downloaded file package folder
            Directory.Delete(path, true);
        }
        catch
        {
            // Only a database that left its location and was never replaced by a usable file is
            // restored here; an error before the move or after the checkpoint copy needs no
            // restore.
            if (originalDatabaseMoved && !databaseReadyForRestart)
            {
                FileExtensions.SafeDelete(databasePath);
                databaseReadyForRestart = await FileExtensions.SafeMoveWithRetryAsync(temporaryDatabasePath, databasePath, ct: CancellationToken.None);

                if (!databaseReadyForRestart)
                {
                    logger.LogError("Failed to restore database from temporary location before restarting services");
                }
            }

            // Rethrowing passes the failure to the caller while finally still resumes the context
            // and, when allowed, restarts services.
            throw;
        }
        finally
        {
            // Caches are invalidated on every exit path because the data under them may have
            // changed or been rolled back.
            SessionMemoryCache.InvalidateCaches();
            dataContextManager.Resume();
            if (servicesStopped && databaseReadyForRestart)
            {
                // Started with CancellationToken.None so a cancelled run does not leave background
                // services stopped.
                await StartServicesAsync(CancellationToken.None);
            }
        }
    }
    
    /// <summary>
    /// Turns one script line into executable SQL: the :NewLineInData: marker becomes the platform
    /// newline, and INSERT and UPDATE gain OR REPLACE so a uniqueness conflict replaces the
    /// existing row instead of aborting the statement. string.Replace is ordinal and
    /// case-sensitive, so only uppercase keywords are rewritten; for example INSERT INTO [Sr]
    /// becomes INSERT OR REPLACE INTO [Sr].
    /// </summary>
    private static string PreProcessCommand(string command) => command
        .Replace(":NewLineInData:", Environment.NewLine) 
        .Replace("INSERT", "INSERT OR REPLACE")
        .Replace("UPDATE", "UPDATE OR REPLACE");

    /// <summary>
    /// Swaps in a complete database downloaded into the first subfolder of path, carries selected
    /// session settings across from that folder's .settings file, then stamps the checkpoint with
    /// the new database.
    /// </summary>
    private async Task DoProcessDatabaseResultAsync(IProgress<ProgressUpdate>? progress, CancellationToken ct)
    {
        string newSessionPath = Directory.GetDirectories(path).FirstOrDefault();
        // Directory.Exists returns false for null, so a path folder without subfolders ends the
        // method before anything is stopped or deleted.
        if (!Directory.Exists(newSessionPath)) return;
        
        // Give the filesystem a moment to release any file handles
        await Task.Delay(500, ct);
        
        var userSession = hasUserSession.UserSession;

        // Transfer earlier DB settings
        var settingsFile = Path.Combine(newSessionPath, ".settings");
        // Only ContractLoadStorage and DeviceContainerDisplayEvent are read; each value is a JSON
        // string holding serialized JSON, so it is parsed twice. Blank values are skipped with
        // continue, other keys are ignored, and a parse error is only logged so the swap still
        // proceeds. userSession is updated before the database moves, so these values stay even if
        // the swap later fails.
        if (File.Exists(settingsFile))
        {
            try
            {
                var settings = JObject.Parse(await File.ReadAllTextAsync(settingsFile, ct));
                foreach (var (key, token) in settings)
                {
                    switch (key)
                    {
                        case nameof(UserSession.ContractLoadStorage) when token is not null:
                        {
                            var value = token.Value<string>();
                            if (string.IsNullOrWhiteSpace(value)) continue;
                            userSession.ContractLoadStorage = JsonConvert.DeserializeObject<ContractLoadStorage>(value);
                            break;
                        }
                        case nameof(UserSession.DeviceContainerDisplayEvent) when token is not null:
                        {
                            var value = token.Value<string>();
                            if (string.IsNullOrWhiteSpace(value)) continue;
                            userSession.DeviceContainerDisplayEvent = JsonConvert.DeserializeObject<DeviceContainerDisplayEvent>(value);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogWarning(e, "** Ignorable error **");
            }
        }
        
        // Start the fun!
        var newDatabasePath = Path.Combine(newSessionPath, "imms.sqlite");

        var databasePath = Path.Combine(userSession.Path, "imms.sqlite");
        var checkpointDatabasePath = Path.Combine(userSession.Path, "checkpoint.sqlite");
        var temporaryDatabasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        var servicesStopped = false;
        var originalDatabaseMoved = false;
        var databaseReadyForRestart = true;

        try
        {
            // stop all background services.
            await StopServicesAsync(ct);
            servicesStopped = true;

            // Detach context from the in-use database
            await dataContextManager.Close(ct);

            // Move current session DB aside
            progress?.Report(new ProgressUpdate { Message = AppResources.CopyingDatabase });
            // Last cancellation check before the live database moves; this move is not given the
            // token, unlike the move of the new file.
            ct.ThrowIfCancellationRequested();

            var moveCurrentSucceeded = await FileExtensions.SafeMoveWithRetryAsync(databasePath, temporaryDatabasePath);
            if (!moveCurrentSucceeded)
            {
                databaseReadyForRestart = File.Exists(databasePath);
                throw new IOException("Failed to move existing database to temporary location: " + temporaryDatabasePath);
            }
            
            originalDatabaseMoved = true;
            // From here until the checkpoint copy, a failure means no usable database is at
            // databasePath, so the catch below moves the original back.
            databaseReadyForRestart = false;

            // Move new downloaded DB to the session DB location
            var moveNewSucceeded = await FileExtensions.SafeMoveWithRetryAsync(newDatabasePath, databasePath, ct: ct);
            if (!moveNewSucceeded)
            {
                // The original is then restored by the catch, since originalDatabaseMoved is true
                // and databaseReadyForRestart is false.
                throw new IOException($"Failed to move new database from '{newDatabasePath}' to '{databasePath}' after multiple retry attempts");
            }

            // Stamp the checkpoint database with the new download
            File.Copy(databasePath, checkpointDatabasePath, true);
            databaseReadyForRestart = true;
        }
        catch
        {
            // Same recovery as the SQL path: the original is restored only when it left its
            // location and nothing usable replaced it.
            if (originalDatabaseMoved && !databaseReadyForRestart)
            {
                FileExtensions.SafeDelete(databasePath);
                databaseReadyForRestart = await FileExtensions.SafeMoveWithRetryAsync(temporaryDatabasePath, databasePath, ct: CancellationToken.None);

                if (!databaseReadyForRestart)
                {
                    logger.LogError("Failed to restore database from temporary location before restarting services");
                }
            }

            throw;
        }
        finally
        {
            SessionMemoryCache.InvalidateCaches();
            dataContextManager.Resume();
            
            // start background services.
            if (servicesStopped && databaseReadyForRestart)
            {
                await StartServicesAsync(CancellationToken.None);
            }
            
            // Unlike the SQL path, the download folder is removed on failure too, so a failed swap
            // cannot be retried from the same files.
            Directory.Delete(path, true);
        }                
    }
    
    /// <summary>
    /// Resolves every registered ISessionScopedService and stops them concurrently; Task.WhenAll
    /// waits for all of them and surfaces a failure only after each has finished.
    /// </summary>
    private Task StopServicesAsync(CancellationToken ct) =>
        Task.WhenAll(serviceProvider.GetServices<ISessionScopedService>()
            .Select(it => it.Stop(ct)));

    /// <summary>
    /// Starts the same set of services concurrently, in the same way StopServicesAsync stops them.
    /// </summary>
    private Task StartServicesAsync(CancellationToken ct) =>
        Task.WhenAll(serviceProvider.GetServices<ISessionScopedService>()
            .Select(it => it.Start(ct)));
}
