/*
 * Runs server work through a client built for the current session's URI, with or without a data
 * context. Each public overload passes its closure to the generic Run, with treatIoAsNetworkError
 * true only for the client-only overloads. The generic Run refuses work unless the network is
 * Available, checks server compatibility, runs the action on the thread pool and posts
 * NetworkAvailableEvent on success. An HTTP 401 becomes UnauthorizedOperationCanceledException
 * after AuthenticationRequiredEvent is posted. A failure that HandleException accepts becomes
 * OperationCanceledException, and any other failure is rethrown.
 */
using System;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

#nullable enable
namespace LordaLin.Imms.Data
{
    public sealed class AsyncNetworkActionExecutor : INetworkActionExecutor
    {
        private readonly IDataContextFactory contextFactory;
        private readonly IImmsClientFactory clientFactory;
        private readonly INetworkStatusMonitor statusMonitor;
        private readonly IServerCompatibilityChecker serverCompatibilityChecker;
        private readonly IHasUserSession hasUserSession;
        private readonly IEventBus eventBus;

        public AsyncNetworkActionExecutor(IDataContextFactory contextFactory, IImmsClientFactory clientFactory, INetworkStatusMonitor statusMonitor, IServerCompatibilityChecker serverCompatibilityChecker, IHasUserSession hasUserSession, IEventBus eventBus)
        {
            this.contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
            this.clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            this.statusMonitor = statusMonitor ?? throw new ArgumentNullException(nameof(statusMonitor));
            this.serverCompatibilityChecker = serverCompatibilityChecker ?? throw new ArgumentNullException(nameof(serverCompatibilityChecker));
            this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        }

        public Task Run(Func<DataContext, ImmsClient, CancellationToken, Task> action, NetworkActionType actionType = NetworkActionType.Interactive, CancellationToken ct = new())
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            // Passing false means a bare top-level IOException from this overload counts as a
            // network error only if it wraps a SocketException or mentions offline.
            return Run(async () =>
            {
                await using DataContext dc = await contextFactory.NewDataContext(ct);
                // The session URI is read when the action executes on the pool, not when Run is
                // called, and only after the data context exists.
                ImmsClient client = clientFactory.NewImmsClient(hasUserSession.UserSession.Uri);
                await action(dc, client, ct);
            }, actionType, false, ct);
        }

        public Task Run(Func<ImmsClient, CancellationToken, Task> action, NetworkActionType actionType = NetworkActionType.Interactive, CancellationToken ct = new())
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            // Passing true means any top-level IOException from these client-only actions is
            // treated as a network failure.
            return Run(async () =>
            {
                ImmsClient client = clientFactory.NewImmsClient(hasUserSession.UserSession.Uri);
                await action(client, ct);
            }, actionType, true, ct);
        }

        public Task<TResult> Run<TResult>(Func<DataContext, ImmsClient, CancellationToken, Task<TResult>> action, NetworkActionType actionType = NetworkActionType.Interactive, CancellationToken ct = new())
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            return Run(async () =>
            {
                await using DataContext dc = await contextFactory.NewDataContext(ct);
                ImmsClient client = clientFactory.NewImmsClient(hasUserSession.UserSession.Uri);
                return await action(dc, client, ct);
            }, actionType, false, ct);
        }

        public Task<TResult> Run<TResult>(Func<ImmsClient, CancellationToken, Task<TResult>> action, NetworkActionType actionType = NetworkActionType.Interactive, CancellationToken ct = new())
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            return Run(async () =>
            {
                ImmsClient client = clientFactory.NewImmsClient(hasUserSession.UserSession.Uri);
                return await action(client, ct);
            }, actionType, true, ct);
        }

        private Task<TResult> Run<TResult>(Func<Task<TResult>> action, NetworkActionType actionType, bool treatIoAsNetworkError, CancellationToken ct)
        {
            if (statusMonitor.NetworkStatus != NetworkStatus.Available)
            {
                _ = eventBus.Post(new NetworkUnavailableEvent(actionType == NetworkActionType.Interactive)).RunAndForget(false);
                return Task.FromException<TResult>(new OperationCanceledException("Network Unavailable"));
            }
            else
            {
                return Task.Run(async () =>
                {
                    ct.ThrowIfCancellationRequested();

                    try
                    {
                        // Runs before the action, so an unknown or incompatible server stops the
                        // request before any context or client is created. Its
                        // OperationCanceledException goes through the same catch block as action
                        // failures.
                        await VerifyServerCompatibility(actionType, ct);

                        TResult result = await action();

                        _ = eventBus.Post(new NetworkAvailableEvent(false)).RunAndForget(false);

                        return result;
                    }
                    catch (Exception e)
                    {
                        // Checked before HandleException, so a 401 is never classified as a
                        // network error. The thrown exception carries no inner exception, and
                        // because it derives from OperationCanceledException, cancellation
                        // handlers also catch it.
                        if (e.GetExceptionCause().TranslateException() is HttpStatusCodeException { StatusCode: HttpStatusCode.Unauthorized })
                        {
                            _ = eventBus.Post(new AuthenticationRequiredEvent(hasUserSession.UserSession, actionType == NetworkActionType.Interactive)).RunAndForget(false);
                            throw new UnauthorizedOperationCanceledException();
                        }
                        else if (HandleException(e, actionType, treatIoAsNetworkError, ct.IsCancellationRequested))
                        {
                            // Example: a canceled request that surfaces as ObjectDisposedException
                            // makes HandleException return true, so it becomes
                            // OperationCanceledException with the original as its inner exception.
                            throw new OperationCanceledException(e.Message, e, ct);
                        }

                        throw;
                    }
                }, ct);
            }
        }

        private Task Run(Func<Task> action, NetworkActionType actionType, bool treatIoAsNetworkError, CancellationToken ct)
        {
            return Run(async () =>
            {
                await action();

                return await Task.FromResult<object?>(null);
            }, actionType, treatIoAsNetworkError, ct);
        }

        private async Task VerifyServerCompatibility(NetworkActionType actionType, CancellationToken ct)
        {
            // The check is skipped entirely when the branch makes it dismissable or disables it.
            if (BranchBehaviors.IsServerCompatibilityDismissAble || !BranchBehaviors.IsServerCompatibilityEnabled)
            {
                return;
            }

            var result = await serverCompatibilityChecker.CheckCompatibility(hasUserSession.UserSession.Uri, ct);

            // Both the fresh result and the monitor's last known status must be Compatible to
            // return without an event. If the result is Compatible but the monitor disagrees, the
            // event is posted, the switch below throws nothing, and the action proceeds.
            if (result.Status == ServerCompatibilityStatus.Compatible && statusMonitor.ServerCompatibilityStatus == ServerCompatibilityStatus.Compatible)
            {
                return;
            }

            _ = eventBus.Post(new ServerCompatibilityEvent(result, actionType == NetworkActionType.Interactive)).RunAndForget(false);

            // Only Unknown and Incompatible abort the request; any other status falls through.
            switch (result.Status)
            {
                case ServerCompatibilityStatus.Unknown:
                    throw new OperationCanceledException("Unable to determine server compatibility");
                case ServerCompatibilityStatus.Incompatible:
                    throw new OperationCanceledException($"Incompatible server version: {result.ServerVersion}");
            }
        }

        private bool HandleException(Exception e, NetworkActionType actionType, bool treatIoAsNetworkError, bool canceled)
        {
            // The status check applies even when canceled. A failure while the monitor reports
            // anything but Available posts NetworkUnavailableEvent and is treated as cancellation.
            if (IsNetworkError(e, treatIoAsNetworkError, canceled) || statusMonitor.NetworkStatus != NetworkStatus.Available)
            {
                _ = eventBus.Post(new NetworkUnavailableEvent(actionType == NetworkActionType.Interactive)).RunAndForget(false);
                return true;
            }
            else if (canceled)
            {
                Exception translated = e.GetExceptionCause().TranslateException();

                // Both the exception as thrown and its translated cause are tested.
                // ReferenceEquals skips the second test when translation returned the same object.
                return IsCancellationRelatedException(e) || (!ReferenceEquals(translated, e) && IsCancellationRelatedException(translated));
            }

            return false;
        }

        /// <summary>
        /// Attempts to determine whether or not the exception was caused by server unavailable or network unavailable.
        /// This is a best effort determination and may not be accurate in all cases.
        /// </summary>
        private static bool IsNetworkError(Exception? e, bool treatIoAsNetworkError, bool canceled)
        {
            // Cancellation is never a network error, so the checks below run only for failures
            // that were not canceled.
            if (canceled)
            {
                return false;
            }

            // Expected cancellation mid-request can surface as raw transport exceptions before they are separable
            // from a real dropped connection, so keep that suppression before applying transport-error heuristics.

            if (treatIoAsNetworkError && e is IOException)
            {
                return true;
            }

            // Matched on the raw exception as well as on the translated cause below, so the
            // outcome does not depend on what type translation produces.
            if (e is HttpRequestException { StatusCode: null })
            {
                return true;
            }

            // HttpStatusCodeException is tested first because a status code means the server
            // answered. UploadFileFailedException defers to its IsRecoverable flag, so a
            // recoverable upload failure posts NetworkUnavailableEvent and is wrapped as
            // cancellation.
            return e?.GetExceptionCause().TranslateException() switch
            {
                HttpStatusCodeException => false,
                SocketException => true,
                UploadFileFailedException uploadFailed => uploadFailed.IsRecoverable,
                HttpRequestException { StatusCode: null } => true,
                IOException { InnerException: SocketException } => true,
                IOException { Message: string message } when message.Contains("offline", StringComparison.OrdinalIgnoreCase) => true,
                WebException { Status: WebExceptionStatus.NameResolutionFailure or WebExceptionStatus.ConnectFailure } => true,
                _ => false
            };
        }

        /// <summary>
        /// A type test, so subclasses of these four exceptions match too.
        /// </summary>
        private static bool IsCancellationRelatedException(Exception e)
        {
            return e is IOException or WebException or SocketException or ObjectDisposedException;
        }
    }
}
