/*
 * Runs a details refresh and decides what happens when it fails: a 404 goes to its own callback,
 * and any other error goes to a classifier that either swallows it or rethrows it.
 * HandleRefreshExceptionAsync is one such classifier a caller can pass in. It separates timeouts,
 * cancellations and other failures by refresh mode, and shows a message only for manual refreshes.
 * IsTimeoutLike and GetFailureReason walk an exception graph depth-first with a stack and a
 * visited set. DetailsRefreshPendingUpdateSnapshot copies the queue's eligible update dependencies
 * once, for later lookups by type and id.
 */
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

internal static class DetailsRefreshExceptionHandler
{
    internal static async Task RunRefreshAsync(
        Func<Task> refreshAsync,
        Func<Task> onNotFoundAsync,
        Func<Exception, Task<DetailsRefreshExceptionHandlingResult>> handleExceptionAsync)
    {
        ArgumentNullException.ThrowIfNull(refreshAsync);
        ArgumentNullException.ThrowIfNull(onNotFoundAsync);
        ArgumentNullException.ThrowIfNull(handleExceptionAsync);

        try
        {
            await refreshAsync();
        }
        catch (Exception ex) when (ExceptionTranslator.TranslateException(ex.GetExceptionCause()) is HttpStatusCodeException httpError &&
                                   httpError.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // Reached only when the filter maps the exception's cause to an
            // HttpStatusCodeException with status 404, so it runs before the stack unwinds. Every
            // other exception falls to the general catch below.
            await onNotFoundAsync();
        }
        catch (Exception ex)
        {
            var result = await handleExceptionAsync(ex);
            if (result == DetailsRefreshExceptionHandlingResult.Rethrow)
            {
                // A bare throw keeps the original stack trace, while a Handled result ends the
                // refresh quietly.
                throw;
            }
        }
    }

    internal static async Task<DetailsRefreshExceptionHandlingResult> HandleRefreshExceptionAsync(
        Exception ex,
        long entitySyncId,
        string entityName,
        string failureMessage,
        DetailsRefreshMode refreshMode,
        IViewModelNavigator navigator,
        ILogger logger,
        CancellationToken progressCancellationToken,
        CancellationToken disposeToken)
    {
        ArgumentNullException.ThrowIfNull(ex);
        ArgumentException.ThrowIfNullOrWhiteSpace(entityName);
        ArgumentException.ThrowIfNullOrWhiteSpace(failureMessage);
        ArgumentNullException.ThrowIfNull(navigator);
        ArgumentNullException.ThrowIfNull(logger);

        // Timeouts are tested first, so an OperationCanceledException whose inner exception is a
        // TimeoutException is reported as a timeout, not as a cancellation.
        if (IsTimeoutLike(ex))
        {
            logger.LogWarning(ex, "{EntityName} details refresh timed out for sync id {EntitySyncId}", entityName, entitySyncId);
            if (refreshMode == DetailsRefreshMode.Manual)
            {
                await navigator.NavigateMessage(failureMessage);
            }

            return DetailsRefreshExceptionHandlingResult.Handled;
        }

        // Cancellation is swallowed only in two cases: the user cancelled a manual refresh
        // (progress token set, dispose token not), or the refresh was automatic. Any other
        // cancellation, such as one from disposal during a manual refresh, is rethrown.
        if (ExceptionTranslator.TranslateException(ex.GetExceptionCause()) is OperationCanceledException)
        {
            if (refreshMode == DetailsRefreshMode.Manual &&
                progressCancellationToken.IsCancellationRequested &&
                !disposeToken.IsCancellationRequested)
            {
                logger.LogDebug("{EntityName} details refresh cancelled by user for sync id {EntitySyncId}", entityName, entitySyncId);
                return DetailsRefreshExceptionHandlingResult.Handled;
            }

            if (refreshMode == DetailsRefreshMode.Automatic)
            {
                logger.LogDebug("{EntityName} details automatic refresh cancelled for sync id {EntitySyncId}", entityName, entitySyncId);
                return DetailsRefreshExceptionHandlingResult.Handled;
            }

            return DetailsRefreshExceptionHandlingResult.Rethrow;
        }

        // Any remaining failure is logged with its flattened reason chain and swallowed, and only
        // a manual refresh shows failureMessage.
        logger.LogWarning(ex, "Failed to refresh {EntityName} details for sync id {EntitySyncId}. Reason: {FailureReason}", entityName, entitySyncId, GetFailureReason(ex));

        if (refreshMode == DetailsRefreshMode.Manual)
        {
            await navigator.NavigateMessage(failureMessage);
        }

        return DetailsRefreshExceptionHandlingResult.Handled;
    }

    internal static bool IsTimeoutLike(Exception ex)
    {
        if (ex == null)
        {
            return false;
        }

        // The stack gives depth-first order, and the visited set stops the walk from revisiting an
        // exception reached through two paths or a cycle.
        var queue = new Stack<Exception>();
        var visited = new HashSet<Exception>();
        queue.Push(ex);

        while (queue.Count > 0)
        {
            var current = queue.Pop();
            if (current == null || !visited.Add(current))
            {
                continue;
            }

            if (current is TimeoutException)
            {
                return true;
            }

            // An IOException counts only by its text; "The operation has timed out" matches "timed
            // out" in any case.
            if (current is IOException ioEx && HasTimeoutMessage(ioEx.Message))
            {
                return true;
            }

            if (current is AggregateException aggregateException)
            {
                foreach (var inner in aggregateException.InnerExceptions)
                {
                    queue.Push(inner);
                }
            }

            // The translator's output is searched as well, so a timeout that appears only after
            // translation is still found. ReferenceEquals skips pushing an unchanged exception.
            var translated = ExceptionTranslator.TranslateException(current);
            if (!ReferenceEquals(translated, current))
            {
                queue.Push(translated);
            }

            if (current.InnerException != null)
            {
                queue.Push(current.InnerException);
            }
        }

        return false;
    }

    private static bool HasTimeoutMessage(string? message)
    {
        // Null, empty or whitespace messages never match.
        return !string.IsNullOrWhiteSpace(message) &&
               (message.Contains("timeout", StringComparison.OrdinalIgnoreCase) ||
                message.Contains("timed out", StringComparison.OrdinalIgnoreCase));
    }

    private static string GetFailureReason(Exception ex)
    {
        if (ex == null)
        {
            return "Unknown error";
        }

        var reasons = new List<string>();
        var visited = new HashSet<Exception>();
        var queue = new Stack<Exception>();
        queue.Push(ex);

        while (queue.Count > 0)
        {
            var current = queue.Pop();
            if (current == null || !visited.Add(current))
            {
                continue;
            }

            // Each entry is the type name, plus the message when there is one. For example, an
            // InvalidOperationException "Bad state" wrapping an IOException "Pipe closed" yields
            // "InvalidOperationException: Bad state | IOException: Pipe closed".
            var reason = string.IsNullOrWhiteSpace(current.Message)
                ? current.GetType().Name
                : current.GetType().Name + ": " + current.Message;

            reasons.Add(reason);

            if (current is AggregateException aggregateException)
            {
                // Pushing in reverse makes the first inner exception pop first, so reasons follow
                // the aggregate's order. Aggregates follow InnerExceptions instead of
                // InnerException.
                for (var i = aggregateException.InnerExceptions.Count - 1; i >= 0; i--)
                {
                    queue.Push(aggregateException.InnerExceptions[i]);
                }
            }
            else if (current.InnerException != null)
            {
                queue.Push(current.InnerException);
            }
        }

        // Distinct drops repeated identical strings but keeps first-seen order.
        return string.Join(" | ", reasons.Distinct());
    }
}

/// <summary>
/// Holds a point-in-time set of dependency (name, reference) pairs, so changes to the queue after
/// construction are not seen.
/// </summary>
internal sealed class DetailsRefreshPendingUpdateSnapshot
{
    private readonly HashSet<(string Name, string Reference)> dependencies;

    internal DetailsRefreshPendingUpdateSnapshot(IServerUpdateQueueService queueService)
    {
        ArgumentNullException.ThrowIfNull(queueService);

        // The set collapses duplicate dependencies and makes each HasPendingUpdate check a hash
        // lookup.
        var result = new HashSet<(string Name, string Reference)>();
        foreach (var dependency in queueService.GetEligibleUpdateDependencies().Select(it => (it.Name, it.Reference)))
        {
            result.Add(dependency);
        }

        dependencies = result;
    }

    internal bool HasPendingUpdate(Type type, long id)
    {
        ArgumentNullException.ThrowIfNull(type);

        // Matches on the full type name from GetFullName(true) and the id as a decimal string, so
        // queue entries must use the same formats; for example, id 42 becomes "42".
        return dependencies.Contains((type.GetFullName(true), id.ToString()));
    }
}
