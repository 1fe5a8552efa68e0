/*
 * Runs network-dependent work that needs only a data context, gated on the network status monitor,
 * and reports outcomes on the event bus. The public Run opens a context and passes through the
 * non-generic adapter into the generic Run. The generic Run refuses work unless the network is
 * Available, runs the action on the thread pool and posts NetworkAvailableEvent on success. On
 * failure it asks HandleException whether to convert the exception into
 * OperationCanceledException. Event posts are not awaited.
 */
using System;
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
    public sealed class AsyncFeedbackActionExecutor : IFeedbackActionExecutor
    {
        private readonly IDataContextFactory contextFactory;
        private readonly INetworkStatusMonitor statusMonitor;
        private readonly IEventBus eventBus;

        public AsyncFeedbackActionExecutor(IDataContextFactory contextFactory, INetworkStatusMonitor statusMonitor, IEventBus eventBus)
        {
            this.contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
            this.statusMonitor = statusMonitor ?? throw new ArgumentNullException(nameof(statusMonitor));
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        }

        public Task Run(Func<DataContext, CancellationToken, Task> action, NetworkActionType actionType = NetworkActionType.Interactive, CancellationToken ct = new())
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            return Run(async () =>
            {
                await using DataContext dc = await contextFactory.NewDataContext(ct);
                await action(dc, ct);
            }, actionType, ct);
        }

        private Task<TResult> Run<TResult>(Func<Task<TResult>> action, NetworkActionType actionType, CancellationToken ct)
        {
            // Checked once before scheduling, so only HandleException sees a status change that
            // happens while the action runs. The event flag is true only for Interactive actions.
            if (statusMonitor.NetworkStatus != NetworkStatus.Available)
            {
                _ = eventBus.Post(new NetworkUnavailableEvent(actionType == NetworkActionType.Interactive)).RunAndForget(false);
                // Returned rather than thrown, so the caller gets the exception when awaiting, and
                // the action is never invoked.
                return Task.FromException<TResult>(new OperationCanceledException("Network Unavailable"));
            }
            else
            {
                return Task.Run(async () =>
                {
                    ct.ThrowIfCancellationRequested();

                    try
                    {
                        TResult result = await action();

                        _ = eventBus.Post(new NetworkAvailableEvent(false)).RunAndForget(false);

                        return result;
                    }
                    catch (Exception e)
                    {
                        // Cancellation is read after the failure, so a failure that coincides with
                        // cancellation is judged as one. On true, the original exception becomes
                        // the inner exception of an OperationCanceledException carrying ct. On
                        // false, it is rethrown as is.
                        if (HandleException(e, actionType, ct.IsCancellationRequested))
                        {
                            throw new OperationCanceledException(e.Message, e, ct);
                        }

                        throw;
                    }
                }, ct);
            }
        }

        private Task Run(Func<Task> action, NetworkActionType actionType, CancellationToken ct)
        {
            return Run(async () =>
            {
                await action();

                // Adapts the non-generic action to the generic path with a null result that is
                // discarded.
                return await Task.FromResult<object?>(null);
            }, actionType, ct);
        }

        private bool HandleException(Exception e, NetworkActionType actionType, bool canceled)
        {
            // The status check applies even when canceled: once the monitor stops reporting
            // Available, any failure is reported as network loss.
            if (IsNetworkError(e, canceled) || statusMonitor.NetworkStatus != NetworkStatus.Available)
            {
                _ = eventBus.Post(new NetworkUnavailableEvent(actionType == NetworkActionType.Interactive)).RunAndForget(false);
                return true;
            }
            else
            {
                switch (e.GetExceptionCause().TranslateException())
                {
                    // Example: with canceled true and a plain IOException, IsNetworkError returns
                    // false. With the status still Available, this case returns true and the
                    // caller wraps the exception.
                    case IOException when canceled:
                    case WebException when canceled:
                    case SocketException when canceled:
                    case ObjectDisposedException when canceled:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Attempts to determine whether or not the exception was caused by server unavailable or network unavailable.
        /// This is a best effort determination and may not be accurate in all cases.
        /// </summary>
        private static bool IsNetworkError(Exception? e, bool canceled)
        {
            if (canceled)
            {
                return false;
            }

            // HttpStatusCodeException comes first because a status code means the server answered.
            // Unreachable cases are a missing status on HttpRequestException, socket errors, an
            // IOException that wraps a socket error or mentions offline, and DNS or connect
            // failures.
            return e?.GetExceptionCause().TranslateException() switch
            {
                HttpStatusCodeException => false,
                SocketException => true,
                HttpRequestException { StatusCode: null } => true,
                IOException { InnerException: SocketException } => true,
                IOException { Message: string message } when message.Contains("offline", StringComparison.OrdinalIgnoreCase) => true,
                WebException { Status: WebExceptionStatus.NameResolutionFailure or WebExceptionStatus.ConnectFailure } => true,
                _ => false
            };
        }
    }
}
