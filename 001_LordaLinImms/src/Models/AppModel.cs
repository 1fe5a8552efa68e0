/*
 * Keeps the active user profile and at most one open user session, and moves the app between them.
 * Changing the profile first closes any open session. Changing the session tears down the old one
 * (session-scoped services, client, caches, database) before restoring any backup database and
 * initializing the new one, then resumes it and posts events. Ending a session logs out on the
 * server when possible and keeps its login details for the next login. It then deletes the session
 * from the profile and removes the log files. Corrupt or unreadable databases are deleted and a
 * message is shown.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Models {
    
    public sealed partial class AppModel : ModelObject, IHasUserSession {

        private readonly ILogger logger = Logging.GetLogger<AppModel>();
        private readonly IEventBus eventBus;
        private readonly IDataContextManager dataContextManager;
        private readonly IServiceProvider serviceProvider;
        private UserProfile userProfile;
        private UserSession userSession;
        /// <summary>
        /// Compared by reference in EndUserSessionAsync: a session matching this one is logged out
        /// on the server even when the network monitor reports it is not authenticated.
        /// </summary>
        private UserSession resumingSession; 
        /// <summary>
        /// Set when a session ends, holding its server URI, user name, provider and scheme so the
        /// next login can start from them; the setter raises change notifications.
        /// </summary>
        private LoginSwitchSessionModel loginSwitchSessionModel;
        
        public AppSettings Settings { get; }
        public UserProfile UserProfile => this.userProfile;
        public UserSession UserSession => this.userSession;
        public LoginSwitchSessionModel LoginSwitchSessionModel {
            get => this.loginSwitchSessionModel;
            set => this.SetProperty(ref this.loginSwitchSessionModel, value);
        }
        
        public AppModel(AppSettings settings, IEventBus eventBus, IDataContextManager dataContextManager, IServiceProvider serviceProvider) {            
            this.Settings = settings ?? throw new ArgumentNullException(nameof(settings));            
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            this.dataContextManager = dataContextManager ?? throw new ArgumentNullException(nameof(dataContextManager));
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        /// <summary>
        /// A null profile is allowed and just clears the profile after closing the session. The
        /// session is closed first because ChangeUserSessionAsync rejects any session whose
        /// UserProfile differs from the current one, so no session may outlive its profile.
        /// </summary>
        public async Task ChangeUserProfileAsync(UserProfile newProfile, CancellationToken ct = default) {
            if (Equals(this.userProfile, newProfile)) {
                return;
            }
            
            if (this.userSession != null) {
                await this.ChangeUserSessionAsync(null, ct);
            }
            
            if (newProfile != null) {
                this.logger.LogInformation("Active user profile: {Path}", newProfile.Path);
                // The token only stops the reload if it is cancelled before the work starts;
                // ReloadSessions itself receives no token.
                await Task.Run(newProfile.ReloadSessions, ct);
                newProfile.LastActive = DateTime.Now;
            }
            
            this.RaisePropertyChanging(nameof(this.UserProfile));
            this.userProfile = newProfile;
            this.RaisePropertyChanged(nameof(this.UserProfile));
        }
        
        public Task<bool> ChangeUserSessionAsync(UserSession newSession, CancellationToken ct = default) {                        
            return this.ChangeUserSessionAsync(newSession, null, ct);
        }
        
        /// <summary>
        /// Returns true when the active session ends up equal to newSession. It returns false when
        /// initialization fails, leaving no session open because the old one is already closed, or
        /// when another call changed the active session while this one was resuming.
        /// </summary>
        public async Task<bool> ChangeUserSessionAsync(UserSession newSession, Func<DataContext, CancellationToken, Task> initializer, CancellationToken ct = default) {
            // A null newSession passes this check and simply closes the current session.
            if (newSession != null && !Equals(newSession.UserProfile, this.UserProfile)) {
                throw new ArgumentException(nameof(newSession));
            }
            
            // Passing the already active session, or null when none is open, does nothing and
            // reports success.
            if (Equals(this.userSession, newSession)) {
                return true;
            }

            // close old session
            if (this.userSession != null) {
                var previousSession = this.userSession;
                    
                this.logger.LogInformation("Closing session {SessionId} for {ProfileId}", previousSession.Id, this.userProfile.Id);
                // Cleared before teardown so observers no longer treat the closing session as
                // resumed.
                previousSession.Resumed = false;
                await this.DestroyUserSessionAsync(previousSession, ct);
                this.SetUserSession(null);
                // The terminated event is posted only after UserSession is already null, and it is
                // not awaited.
                this.eventBus.Post(new SessionTerminatedEvent(previousSession)).RunAndForget();
            }
                
            // open new session
            if (newSession != null) {
                this.logger.LogInformation("Initializing session {SessionId} for {ProfileId}", newSession.Id, this.userProfile.Id);
                newSession.Resumed = false;
                // The old database is closed before this point, so the data context manager is
                // initialized afresh with the new session's file.
                if (!await this.InitializeUserSessionAsync(newSession, initializer, ct)) {
                    this.logger.LogInformation("Initializing session {SessionId} for {ProfileId} failed", newSession.Id, this.userProfile.Id);
                    return false;
                }
                newSession.LastActive = DateTime.Now;
                newSession.Initialized = true;
            }
                
            // Published before resuming, so observers see the new session while
            // ResumeUserSessionAsync runs; Resumed stays false until it finishes.
            this.SetUserSession(newSession);
                
            if (newSession != null) {
                await this.ResumeUserSessionAsync(newSession, ct);
                // While the resume is awaited, a concurrent change or end can replace the active
                // session; in that case neither Resumed nor the initiated event is set for this
                // session.
                if (!Equals(this.userSession, newSession)) {                            
                    return false; // Tame asyc race wierdness
                }
                newSession.Resumed = true;
                this.eventBus.Post(new SessionInitiatedEvent(newSession)).RunAndForget();
            }
                
            return Equals(this.userSession, newSession);                                        
        }
        
        public Task EndUserSessionAsync(CancellationToken ct = default) {
            return this.EndUserSessionAsync(this.userSession, ct);
        }
        
        public async Task EndUserSessionAsync(UserSession expectedSession, CancellationToken ct = default) {

            // Compared by reference, so only the caller that still sees its session as active
            // proceeds; later duplicate calls return here.
            if (expectedSession == null || !ReferenceEquals(this.userSession, expectedSession)) {
                // An async race condition can invoke this method concurrently on logout. 
                return;
            }
            
            var session = expectedSession;
            
            this.logger.LogInformation("Ending session {SessionId} for {ProfileId}", session.Id, this.userProfile.Id);
            
            // Remember the login details of the ending session so that the next login can be started quickly.
            this.LoginSwitchSessionModel = new LoginSwitchSessionModel {                
                ServerUri = session.Uri.AbsoluteUri,
                Username = session.UserName,
                AuthenticationProviderId = session.AuthenticationProviderId,
                AuthScheme = session.AuthScheme
            };
            
            // Log out on the server only if the network is available and the session is authenticated or
            // currently being resumed. Failures are logged and ignored.
            var networkStatusMonitor = this.serviceProvider.GetRequiredService<INetworkStatusMonitor>();
            if (networkStatusMonitor != null && networkStatusMonitor.NetworkStatus == NetworkStatus.Available) {
                if (networkStatusMonitor.Authenticated || ReferenceEquals(this.resumingSession, session)) {
                    
                    try {
                        await this.serviceProvider.GetRequiredService<IAuthenticationService>().Logout(session.Uri, ct);
                    }
                    catch (Exception exception) {
                        ExceptionHandler.OnIgnoredException(exception);
                    }
                }
            }
            
            // The active session may have changed while logging out.
            if (!ReferenceEquals(this.userSession, session)) {
                return;
            }
            
            // Closing through ChangeUserSessionAsync stops services, resets caches, closes the
            // database and posts the terminated event before any files are removed.
            await this.ChangeUserSessionAsync(null, ct);                            
            
            this.serviceProvider.GetService<IOAuthSecureStorage>()?.RemoveAllData(session.Uri.Authority);
            
                
            // Deleting the session from the profile happens only after the database is closed
            // above; the log files are removed last.
            this.userProfile.DeleteSession(session.Id);
            RemoveLogFiles();
        }
        
        /// <summary>
        /// Returns true only when database initialization and the optional initializer both
        /// succeed. Exceptions from them are caught and turned into a false result, with
        /// newSession.Message explaining the failure in each case except corruption. Exceptions
        /// thrown while handling those failures, such as from the message dialog, still propagate.
        /// </summary>
        private async Task<bool> InitializeUserSessionAsync(UserSession newSession, Func<DataContext, CancellationToken, Task> initializer, CancellationToken ct) {
            
            this.eventBus.Post(new DataContextInitializationStartedEvent(newSession)).RunAndForget();

            var databaseFilePath = Path.Combine(newSession.Path, "imms.sqlite");
            var databaseBackupFilePath = Path.Combine(newSession.Path, "imms_copy.sqlite");

            var backupRestoreAttemptFailed = false;            
            // A leftover copy of the database file replaces the main file before it is opened,
            // using MoveWithRetryAsync with retryCount 5 and 1000 ms between retries.
            if (Path.Exists(databaseBackupFilePath)) {                
                try {
                    this.logger.LogInformation("Restoring backup database");
                    var restored = await SqliteDatabaseFiles.MoveWithRetryAsync(databaseBackupFilePath, databaseFilePath, retryCount: 5, retryDelayMs: 1000, ct: ct);
                    if (!restored) {
                        throw new IOException($"Failed to restore backup database from '{databaseBackupFilePath}' to '{databaseFilePath}' after multiple retry attempts");
                    }
                    this.logger.LogInformation("Successfully restored backup database");
                    newSession.Message = AppResources.RestoredDatabaseFromBackup + " " + AppResources.PleaseSyncTheApplicationImmediately;
                }
                catch (Exception exception) {
                    // Passed on as preserveBackup, so if the main database then proves corrupt, a
                    // backup that could not be moved is kept instead of deleted.
                    backupRestoreAttemptFailed = true;
                    this.logger.LogInformation("Failed to restore backup database");
                    newSession.Message = AppResources.FailedToRestoreBackupDatabase + " " + AppResources.IfTheProblemRemainsPleaseReinstallTheApplication;
                    ExceptionHandler.OnIgnoredException(exception);
                }
            }
            
            try {                
                await this.dataContextManager.Initialize(databaseFilePath, DbInitStrategy.PerformUpgrade, ct);            
                if (initializer != null) { 
                    // The initializer gets its own data context, disposed when it returns; an
                    // exception from it is handled by the same catches as a failed database
                    // initialization.
                    await using var dc = await this.dataContextManager.NewDataContext(ct);
                    await initializer(dc, ct);
                }
                this.eventBus.Post(new DataContextInitializationCompletedEvent(newSession)).RunAndForget();
                return true;
            }
            catch (DatabaseEncryptionKeyException eke) {
                this.logger.LogError(eke, "Database encryption key mismatch for session {SessionId}", newSession.Id);
                // Encryption key mismatch - delete potentially unreadable database files and backup files, show user-facing prompt
                await this.HandleDatabaseEncryptionKeyLossAsync(databaseFilePath, databaseBackupFilePath, newSession, eke, ct);
                return false;
            }
            catch (SqliteException se) when (se.SqliteErrorCode == SQLitePCL.raw.SQLITE_CORRUPT) {
                // Database is corrupt - delete it and let user know                                                
                await this.HandleCorruptDatabaseDuringInitializationAsync(databaseFilePath, databaseBackupFilePath, backupRestoreAttemptFailed, se, ct); 
                return false;
            }
            catch (SqliteException se) when (se.SqliteErrorCode == SQLitePCL.raw.SQLITE_NOTADB) {   
                // Database encryption error (SQLITE_NOTADB) - another cause of database encryption key mismatch
                this.logger.LogError(se, "Database encryption error (SQLITE_NOTADB) for session {SessionId}", newSession.Id);
                await this.HandleDatabaseEncryptionKeyLossAsync(databaseFilePath, databaseBackupFilePath, newSession, se, ct);

                return false;
            }
            catch (Exception ex) {
                this.logger.LogError(ex, "Failed to initialize database for session {SessionId}", newSession.Id);
                // Other database initialization error
                newSession.Message = AppResources.FailedToInitializeDatabase + " " + AppResources.IfTheProblemRemainsPleaseReinstallTheApplication;
                ExceptionHandler.OnIgnoredException(ex);
                return false;
            }
        }

        /// <summary>
        /// Closes the session without cancellation and without letting a failing step stop the
        /// rest, so UserSession is cleared and the terminated event posted even if teardown throws.
        /// It does nothing when the session is no longer active.
        /// </summary>
        private async Task ForgetUserSessionAsync(UserSession session) {
            if (!ReferenceEquals(this.userSession, session)) {
                return;
            }

            session.Resumed = false;
            await this.DestroyUserSessionBestEffortAsync(session);
            this.SetUserSession(null);
            this.eventBus.Post(new SessionTerminatedEvent(session)).RunAndForget();
        }

        private async Task DestroyUserSessionBestEffortAsync(UserSession session) {
            // Services are stopped one at a time, each in its own best-effort step, so one failing
            // Stop does not skip the others.
            foreach (var service in this.serviceProvider.GetServices<ISessionScopedService>()) {
                await this.RunBestEffortAsync(
                    session,
                    () => service.Stop(CancellationToken.None),
                    "stop session scoped service");
            }

            await this.RunBestEffortAsync(session, () => {
                this.serviceProvider.GetService<IImmsClientFactory>()?.Reset();
                SessionMemoryCache.InvalidateCaches();
                this.serviceProvider.GetService<IAutoCompleteProvider>()?.Clear();
                return Task.CompletedTask;
            }, "reset cached session state");

            await this.RunBestEffortAsync(
                session,
                () => this.dataContextManager.Close(CancellationToken.None),
                "close database");            
        }

        /// <summary>
        /// Any exception from the step is logged with the description and session id and then
        /// swallowed.
        /// </summary>
        private async Task RunBestEffortAsync(UserSession session, Func<Task> step, string description) {
            try {
                await step();
            }
            catch (Exception exception) {
                this.logger.LogError(exception, "Failed to {Description} for session {SessionId}", description, session.Id);
            }
        }

        /// <summary>
        /// Change notifications are raised only when the value actually differs.
        /// </summary>
        private void SetUserSession(UserSession session) {            
            if (Equals(this.userSession, session)) {
                return;
            }
            
            this.RaisePropertyChanging(nameof(this.UserSession));
            this.userSession = session;
            this.RaisePropertyChanged(nameof(this.UserSession));
        }
        
        private async Task DestroyUserSessionAsync(UserSession session, CancellationToken ct) {
            // All session-scoped services are stopped concurrently. An exception from any Stop
            // propagates out of this method before caches are reset and the database is closed.
            await Task.WhenAll(this.serviceProvider.GetServices<ISessionScopedService>().Select(it => it.Stop(ct)));
            this.serviceProvider.GetService<IImmsClientFactory>()?.Reset();
            SessionMemoryCache.InvalidateCaches();
            this.serviceProvider.GetService<IAutoCompleteProvider>()?.Clear();
            await this.dataContextManager.Close(ct);            
        }
        
        /// <summary>
        /// The log sink is stopped while files are deleted and restarted in finally, so logging
        /// resumes even if a delete throws. ToArray takes the file list before any deletion.
        /// </summary>
        private static void RemoveLogFiles() {
            var serilogSink = App.Services.GetRequiredService<ISerilogSink>();
            serilogSink.Stop();
            try {
                foreach (var file in App.Services.GetRequiredService<ILogFileProvider>().GetLogFiles().ToArray()) {
                    file.Delete();
                }
            }
            finally {
                serilogSink.Start();    
            }            
        }
        
        /// <summary>
        /// Shows the corruption message first, then ends the current session, which also deletes it
        /// from the profile and removes log files.
        /// </summary>
        private async Task DoHandleCorruptDatabaseAsync(SqliteException sqliteException, CancellationToken ct) {
            await this.ShowCorruptDatabaseMessageAsync(sqliteException, ct);            
            await this.EndUserSessionAsync(ct);
        }

        private async Task HandleCorruptDatabaseDuringInitializationAsync(
            string databaseFilePath,
            string databaseBackupFilePath,
            bool preserveBackup,
            SqliteException sqliteException,
            CancellationToken ct) {
            // Delete is given the main database path and works on its whole file set.
            SqliteDatabaseFiles.Delete(databaseFilePath);
            this.logger.LogInformation("Deleted corrupt database file set during session initialization");

            if (!preserveBackup) {
                SqliteDatabaseFiles.Delete(databaseBackupFilePath);
                this.logger.LogInformation("Deleted corrupt backup database file set during session initialization");
            }

            await this.ShowCorruptDatabaseMessageAsync(sqliteException, ct);
        }

        /// <summary>
        /// Awaits the dialog's Result, so callers continue only after the presented message
        /// completes.
        /// </summary>
        private async Task ShowCorruptDatabaseMessageAsync(SqliteException sqliteException, CancellationToken ct) {
            this.logger.LogError(sqliteException, "SQLite Error Code: {ErrorCode}, ExtendedErrorCode: {ExtendedErrorCode} - {Message}", sqliteException.SqliteErrorCode, sqliteException.SqliteExtendedErrorCode, sqliteException.Message);
            var messagePresenter = App.Services.GetRequiredService<IMessagePresenter>();
            if (messagePresenter != null) {
                var vm = await messagePresenter.Present(
                    AppResources.ApplicationCorruption,
                    AppResources.TheStorageHasBecomeCorrupt,
                    hasConfirmButton: false,
                    ct: ct);
                if (vm != null) {
                    await vm.Result;
                }
            }
        }
        
        /// <summary>
        /// Both the main and the backup database are deleted, because a backup encrypted with the
        /// same key would be unreadable too. The session message is set after the dialog completes.
        /// </summary>
        private async Task HandleDatabaseEncryptionKeyLossAsync(string databaseFilePath, string databaseBackupFilePath, UserSession session, Exception exception, CancellationToken ct) {
            this.logger.LogError(exception, "Database encryption key loss or mismatch detected");

            SqliteDatabaseFiles.Delete(databaseFilePath);
            this.logger.LogInformation("Deleted unreadable database file set");

            SqliteDatabaseFiles.Delete(databaseBackupFilePath);
            this.logger.LogInformation("Deleted unreadable backup database file set");

            var messagePresenter = App.Services.GetRequiredService<IMessagePresenter>();
            if (messagePresenter != null) {
                var vm = await messagePresenter.Present(
                    "Encryption Key Lost",
                    "The database encryption key has been lost (possibly due to device PIN change or secure storage reset). Your local data cannot be recovered. Please sync from the server to restore your data.",
                    hasConfirmButton: false,
                    ct: ct);
                if (vm != null) {
                    await vm.Result;
                }
            }

            session.Message = "Database encryption key lost. Local data deleted. Please sync from server.";
        }
    }
}
