/*
 * Base for containers that pull a single case from the server. RefreshCaseAsync reads the local
 * case context and stops early for a missing case, a case without SyncId, or a case with queued
 * local updates. Otherwise it runs a network refresh behind a progress display, then refreshes the
 * view model and posts EntitySynchronizedEvent. A not-found response deletes the case locally
 * instead. If the refresh is cancelled, the UserAuthenticated handler stays registered, so a later
 * authentication repeats the refresh with the stored arguments; Dispose removes that handler.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels;

    public abstract class CaseRefreshableContainerViewModel<TParameter> : RefreshableContainerViewModel<TParameter>
        where TParameter : IHasViewModelBackStack
    {
        private readonly INetworkActionExecutor networkActionExecutor;
        private readonly IServerUpdateQueueService serverUpdateQueueService;
        private readonly INetworkActionMonitor networkActionMonitor;
        private readonly Microsoft.Extensions.Logging.ILogger logger = LordaLin.Imms.Diagnostics.Logging.GetLogger<CaseRefreshableContainerViewModel<TParameter>>();
        /// <summary>
        /// Stores the arguments of the last refresh so UserAuthenticated can repeat it exactly.
        /// </summary>
        private long refreshCaseId;
        private bool refreshDownloadDevices;

        protected CaseRefreshableContainerViewModel(IDataActionExecutor dataActionExecutor, INetworkActionExecutor networkActionExecutor,
            IServerUpdateQueueService serverUpdateQueueService, IViewModelNavigator navigator, INetworkActionMonitor networkActionMonitor,
            IEventBus eventBus)
            : base(dataActionExecutor, navigator, eventBus)
        {
            this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
            this.serverUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));
            this.networkActionMonitor = networkActionMonitor ?? throw new ArgumentNullException(nameof(networkActionMonitor));
        }

        public override void Dispose()
        {
            // The handler can still be registered after a cancelled refresh, so it is removed
            // here.
            networkActionMonitor.RemoveEventHandler(UserAuthenticated);
            base.Dispose();
        }

        protected async Task RefreshCaseAsync(DataContext dc, long caseId, bool downloadDevices = false, CancellationToken ct = default)
        {
            // These are stored before any early return, so even a refresh that stops early updates
            // the retry target.
            refreshCaseId = caseId;
            refreshDownloadDevices = downloadDevices;

            var caseData = await dc.GetCaseRefreshContextAsync(caseId, ct);
            // A missing local case is only logged; the user sees no message.
            if (caseData is null)
            {
                logger.LogError("Couldn't find a case with id: {CaseId}", caseId);
                return;
            }

            // Without a SyncId there is no server id to refresh by, so the method returns
            // silently.
            if (caseData.SyncId is null)
            {
                return;
            }

            // No refresh is done while the server update queue still holds an update for this
            // case. Instead an analytics event records the SyncId and the user is told the case
            // has pending updates.
            if (serverUpdateQueueService.HasUpdatePendingFor(typeof(SR), caseId))
            {
                await EventBus.PostAnalyticsEvent(GetType(), "DisplayCaseHasPendingUpdates", "RefreshCaseAsync",
                    AnalyticsEventProperties.WithId(caseData.SyncId, "SyncId"));

                await Navigator.NavigateMessage(AppResources.CaseHasPendingUpdates, null, null, ct);
                return;
            }

            // The handler is added before the network call. This flag decides in the finally block
            // whether it is removed again.
            var removeUserAuthenticatedEventHandler = true;
            networkActionMonitor.AddEventHandler(UserAuthenticated);
            try
            {
                try
                {
                    // The progress display is disposed when the try block ends. The network action
                    // is cancelled through the progress view's own token, not through ct.
                    await using var pc = await Navigator.DisplayProgressAsync(null, ct);
                    await networkActionExecutor.Run(new CaseRefreshNetworkAction()
                    {
                        CaseId = caseData.SyncId.Value,
                        DownloadDevices = downloadDevices,
                        Progress = pc.ViewModel.Progress
                    }, pc.ViewModel.GetCancellationToken());
                    // The UI is refreshed only after the network refresh completes without an
                    // exception.
                    await RefreshUiAsync(dc, caseData.SyncId.Value, ct);
                }
                catch (Exception ex)
                {
                    // The exception is reduced to its cause and translated before matching, so a
                    // not-found wrapped in other exceptions is still recognised.
                    var cause = ExceptionTranslator.TranslateException(ex.GetExceptionCause());
                    // On not-found, the error is tracked and logged. Then, inside one transaction,
                    // the case is marked as locally deleted and deleted by its SyncId. The
                    // transaction is committed before the UI refresh. Returning here skips the
                    // generic failure message.
                    if (cause is HttpStatusCodeException { StatusCode: HttpStatusCode.NotFound })
                    {
                        LordaLin.Imms.Diagnostics.CrashHelper.TrackError(ex, new Dictionary<string, string>
                        {
                            ["CaseId"] = caseData.SyncId.Value.ToString(),
                            ["CaseNumber"] = caseData.Number
                        }, null, true);
                        logger.LogInformation("Deleting local case after case refresh returned not found. Source={Source}, CaseLocalId={CaseLocalId}, CaseSyncId={CaseSyncId}, CaseNumber={CaseNumber}",
                            "CaseRefresh404", caseData.Id, caseData.SyncId, caseData.Number);
                        logger.LogInformation("No access or does not exist Case: {Number}", caseData.Number);

                        await using (var tx = await dc.BeginTransactionAsync(ct))
                        {
                            await LocalDeletedCaseMarker.TrackAsync(dc, "CaseRefresh404", caseData.Number, null, ct);
                            await dc.BatchDeleteObjectsBySyncIdsAsync<SR>(new List<long> { caseData.SyncId.Value }, false, ct);
                            await tx.CommitAsync(ct);
                            await RefreshUiAsync(dc, caseData.SyncId.Value, ct);
                        }
                        return;
                    }

                    // A cancellation whose outer exception is not a TimeoutException is rethrown.
                    // The flag is cleared so the handler stays registered and a later
                    // authentication can retry.
                    if (cause is OperationCanceledException && ex is not TimeoutException)
                    {
                        removeUserAuthenticatedEventHandler = false;
                        throw;
                    }

                    // Any other failure is logged and shown as a generic refresh-failed message.
                    // The finally block then removes the handler.
                    logger.LogError(ex, "Case: {Number} -- refresh failed", caseData.Number);
                    await Navigator.NavigateMessage(AppResources.CaseRefreshFailed, null, null, ct);
                }
            }
            finally
            {
                if (removeUserAuthenticatedEventHandler)
                    networkActionMonitor.RemoveEventHandler(UserAuthenticated);
            }
        }

        private async Task RefreshUiAsync(DataContext dc, long syncId, CancellationToken ct = default)
        {
            // The view model is refreshed first. The synchronisation event is then posted without
            // waiting, carrying the server SyncId.
            await RefreshViewModelAsync(dc, ct);
            EventBus.Post(new EntitySynchronizedEvent(UpdateActionObject.Case, syncId)).RunAndForget(false);
        }

        /// <summary>
        /// Reruns RefreshCaseAsync in a new data context with refreshCaseId and
        /// refreshDownloadDevices, the arguments of the last refresh. The run is not awaited.
        /// </summary>
        private void UserAuthenticated(object? sender, EventArgs eventArgs) => DataActionExecutor
            .Run(async (dc, ct) => await RefreshCaseAsync(dc, refreshCaseId, refreshDownloadDevices, ct)).RunAndForget(false);
    }
