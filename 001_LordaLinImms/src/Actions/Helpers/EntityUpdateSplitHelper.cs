/*
 * Recovers from a server validation rejection of an entity update by resending its still-unsynced
 * parts in separate requests. TrySplitAsync checks the status code and filters the snapshot
 * update's material, miscellaneous and activity collections against local rows. It then builds a
 * resource-usages-only clone and an activities-only clone of the template action, each with a
 * fresh UUID and no files, and sends them through the context's send delegate. A rejected part
 * falls back to moving its content into the description, and activities may be resent one at a
 * time. Failures are logged, and the first one is rethrown only after both parts have been tried;
 * otherwise the snapshot is stripped and its effective time advanced.
 */
using LordaLin.Imms.Actions.Utility;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Runtime.ExceptionServices;

namespace LordaLin.Imms.Actions.Helpers;

internal static partial class EntityUpdateSplitHelper
{
    /// <summary>
    /// Returns false, sending nothing, when the status is not 400, 409 or 422, when the template or
    /// either update is unavailable, or when nothing is pending. The pending items come from the
    /// snapshot update while the clones come from the template, so the clones' collections are
    /// replaced. Example: a 409 with two unsynced material usages and no pending activities sends
    /// one resource request; if it succeeds, the snapshot is stripped and the method returns true.
    /// </summary>
    internal static async Task<bool> TrySplitAsync<TAction>(
        EntityUpdateSplitContext<TAction> context,
        HttpStatusCodeException exception,
        CancellationToken ct)
        where TAction : class
    {
        if (context == null) throw new ArgumentNullException(nameof(context));

        if (exception == null || !IsValidationError(exception)) return false;
        TAction? template = context.GetTemplateAction?.Invoke();
        if (template == null) return false;

        ImmsEntityUpdate_DTO templateUpdate = context.GetEntityUpdate(template);
        // GetEntityUpdate is invoked without a null check, while the template and snapshot getters
        // are optional and a missing one ends the split with false.
        ImmsEntityUpdate_DTO? snapshotUpdate = context.GetSnapshotEntityUpdate?.Invoke();
        if (templateUpdate == null || snapshotUpdate == null) return false;

        context.Logger.LogInformation(
            "{Prefix} split: server rejected request, attempting to resend in parts", context.LogPrefix);

        ICollection<MaterialUsage_DTO>? pendingMaterialUsages =
            await FilterPendingMaterialUsagesAsync(context.DataContext, snapshotUpdate.MaterialUsages, ct);
        ICollection<MiscellaneousUsage_DTO>? pendingMiscUsages =
            await FilterPendingMiscellaneousUsagesAsync(context.DataContext, snapshotUpdate.MiscellaneousUsages, ct);
        ICollection<Activity_DTO>? pendingActivities =
            await FilterPendingActivitiesAsync(context.DataContext, snapshotUpdate.Activities, ct);

        bool hasResourceUsage = HasPendingResourceUsage(pendingMaterialUsages, pendingMiscUsages);
        // A null list makes the lifted comparison false, so it counts as no activities.
        bool hasActivities = pendingActivities?.Count > 0;
        if (!hasResourceUsage && !hasActivities) return false;

        // Captured by both send lambdas. The resource lambda sets it first and the activities
        // lambda fills it only when still empty, so the failure rethrown is the first one in call
        // order.
        Exception? splitFailure = null;

        if (hasResourceUsage)
        {
            context.Logger.LogInformation("{Prefix} split: sending resource usages only request", context.LogPrefix);

            // A null clone or null update skips this part without recording a failure.
            TAction? resourceAction = PrepareClone(context, template);
            if (resourceAction != null)
            {
                ImmsEntityUpdate_DTO? resourceUpdate = context.GetEntityUpdate(resourceAction);
                if (resourceUpdate != null)
                {
                    resourceUpdate.MaterialUsages = pendingMaterialUsages;
                    resourceUpdate.MiscellaneousUsages = pendingMiscUsages;
                    StripActivities(resourceUpdate);
                    // Gives this request the snapshot's effective time and moves the snapshot 10
                    // ms later, so each request built afterwards gets a later time.
                    BumpEffectiveTime(context, resourceUpdate);

                    // A failure here is logged and recorded so the activities request below is
                    // still attempted.
                    await ExecuteIgnoringFailure(context, async () => { try { await SendResourceUsagesAsync(context, resourceAction, ct); } catch (Exception e) { splitFailure = e; throw; } }, "resource usages only");
                }
            }
        }

        if (hasActivities)
        {
            context.Logger.LogInformation("{Prefix} split: sending activities only request", context.LogPrefix);

            TAction? activitiesAction = PrepareClone(context, template);
            if (activitiesAction != null)
            {
                ImmsEntityUpdate_DTO? activitiesUpdate = context.GetEntityUpdate(activitiesAction);
                if (activitiesUpdate != null)
                {
                    activitiesUpdate.Activities = pendingActivities;
                    StripResourceUsage(activitiesUpdate);
                    BumpEffectiveTime(context, activitiesUpdate);

                    await ExecuteIgnoringFailure(context, async () => { try { await SendActivitiesAsync(context, activitiesAction, ct); } catch (Exception e) { splitFailure ??= e; throw; } }, "activities only");
                }
            }
        }

        // A failed sub-request leaves the snapshot untouched and is passed on to the caller.
        if (splitFailure != null) ExceptionDispatchInfo.Capture(splitFailure).Throw();

        // Reached only when no part recorded a failure. The snapshot is fetched again after
        // stripping, and a null result makes the bump a no-op.
        context.StripSnapshotAction?.Invoke();
        BumpEffectiveTime(context, context.GetSnapshotEntityUpdate?.Invoke());

        // True only when every sub-request was sent.
        return true;
    }

    internal static void StripActivities(ImmsEntityUpdate_DTO? update)
    {
        if (update == null) return;
        update.Activities = null;
    }

    /// <summary>
    /// Material and miscellaneous usages are set and cleared together in this helper, so they
    /// travel in the same request.
    /// </summary>
    internal static void StripResourceUsage(ImmsEntityUpdate_DTO? update)
    {
        if (update == null) return;
        update.MaterialUsages = null;
        update.MiscellaneousUsages = null;
    }

    /// <summary>
    /// Returns null when there is no clone delegate or it yields null. Identifiers are reset before
    /// the update is read from the clone, and only then are its UUID replaced and its files
    /// cleared.
    /// </summary>
    private static TAction? PrepareClone<TAction>(
        EntityUpdateSplitContext<TAction> context,
        TAction? template)
        where TAction : class
    {
        TAction? action = context.CloneAction?.Invoke(template!);
        if (action == null) return null;

        context.ResetActionIdentifiers?.Invoke(action);

        // Each sub-request gets a fresh UUID to avoid server-side reconciliation conflicts
        // when the initial request partially failed and some records were already created.
        ImmsEntityUpdate_DTO? clonedUpdate = context.GetEntityUpdate(action);
        if (clonedUpdate != null)
        {
            clonedUpdate.Uuid = Guid.NewGuid().ToString();

            // Files are large and already persisted on the server from the initial attempt.
            // They are not required to be re-sent in split requests.
            clonedUpdate.Files = null;
        }

        return action;
    }

    /// <summary>
    /// Only an HttpStatusCodeException triggers the fallback; other exceptions, and a failure of
    /// the retry, reach the caller. The retry reuses the same action and UUID, with the server's
    /// response content, or the exception message when content is null, written into the
    /// description.
    /// </summary>
    private static async Task SendResourceUsagesAsync<TAction>(
        EntityUpdateSplitContext<TAction> context,
        TAction action,
        CancellationToken ct)
        where TAction : class
    {
        try
        {
            await context.SendPartialUpdateAsync(action, ct);
        }
        catch (HttpStatusCodeException resourceException)
        {
            EntityUpdateFallbackFormatter.MoveResourceUsageToDescription(
                context.GetEntityUpdate(action), resourceException.Content ?? resourceException.Message);
            StripResourceUsage(context.GetEntityUpdate(action));
            context.Logger.LogInformation(
                "{Prefix} split: sending resource usages moved to description request", context.LogPrefix);

            // The server rejected this sub-request and no records were saved (the server
            // rolls back the entire SubmitEntityUpdate transaction on error).
            // It is safe to retry with resource usages nullified and moved to the description.
            await context.SendPartialUpdateAsync(action, ct);
        }
    }

    // Sends the activities-only request; when the server rejects it and single requests are
    // enabled, each activity is resent on its own so one bad activity does not block the others.
    private static async Task SendActivitiesAsync<TAction>(
        EntityUpdateSplitContext<TAction> context,
        TAction action,
        CancellationToken ct)
        where TAction : class
    {
        // Without single requests enabled the exception filter is false and the bulk failure
        // propagates unchanged.
        try
        {
            await context.SendPartialUpdateAsync(action, ct);
        }
        catch (HttpStatusCodeException) when (context.EnableSingleActivityRequests)
        {
            Exception? singleFailure = null;
            // ToList fixes the activities before any clone is made; a null update or null
            // collection gives an empty loop, and the method returns normally.
            foreach (Activity_DTO activity in context.GetEntityUpdate(action)?.Activities?.ToList() ?? [])
            {
                // Each single request is cloned from the activities-only action, so it gets
                // another fresh UUID and a later effective time.
                TAction? singleAction = PrepareClone(context, action);
                ImmsEntityUpdate_DTO? singleUpdate = singleAction == null ? null : context.GetEntityUpdate(singleAction);
                // An activity whose clone or update is null is skipped without recording a
                // failure.
                if (singleUpdate == null) continue;

                singleUpdate.Activities = [activity];
                BumpEffectiveTime(context, singleUpdate);

                await ExecuteIgnoringFailure(context, async () => { try { await SendSingleActivityAsync(context, singleAction, activity, null, ct); } catch (Exception e) { singleFailure ??= e; throw; } }, "single activity");
            }

            // The other activities are still sent; the first failure is then passed on.
            if (singleFailure != null) ExceptionDispatchInfo.Capture(singleFailure).Throw();
        }
    }

    // Attempts to send a single activity request, and moves it to the description if it fails.
    private static async Task SendSingleActivityAsync<TAction>(
        EntityUpdateSplitContext<TAction> context,
        TAction? action,
        Activity_DTO? activity,
        string? reason,
        CancellationToken ct)
        where TAction : class
    {
        context.Logger.LogInformation(
            "{Prefix} split: sending single activity request for {ActivityUuid}",
            context.LogPrefix, activity?.Uuid ?? "unknown");

        try
        {
            await context.SendPartialUpdateAsync(action, ct);
        }
        catch (HttpStatusCodeException singleException)
        {
            // The reason argument is null at the only call here, so the server's response content,
            // then the exception message, becomes the reason. The retry sends the same action with
            // no activities; a second failure leaves this method.
            await EntityUpdateFallbackFormatter.MoveActivityToDescription(
                context.DataContext,
                context.GetEntityUpdate(action),
                activity,
                reason ?? singleException.Content ?? singleException.Message,
                ct);
            StripActivities(context.GetEntityUpdate(action));
            context.Logger.LogInformation(
                "{Prefix} split: sending activity moved to description request", context.LogPrefix);
            await context.SendPartialUpdateAsync(action, ct);
        }
    }

    /// <summary>
    /// Swallows every exception, cancellation included, after a warning log. Failures reach
    /// TrySplitAsync only through the variable each lambda sets before rethrowing.
    /// </summary>
    private static async Task ExecuteIgnoringFailure<TAction>(
        EntityUpdateSplitContext<TAction> context,
        Func<Task> action,
        string operation)
        where TAction : class
    {
        try
        {
            await action();
        }
        catch (Exception exception)
        {
            context.Logger.LogWarning(
                exception,
                "Failed to send split '{Context}' request",
                operation);
        }
    }

    /// <summary>
    /// Example with a snapshot time T: the resource request gets T and the snapshot T+10 ms; the
    /// activities request gets T+10 ms and the snapshot T+20 ms; the final bump with the snapshot
    /// as its own target leaves it at T+30 ms. With no snapshot time, the current UTC time serves
    /// as T.
    /// </summary>
    private static void BumpEffectiveTime<TAction>(
        EntityUpdateSplitContext<TAction> context,
        ImmsEntityUpdate_DTO? update)
        where TAction : class
    {
        if (update == null) return;

        ImmsEntityUpdate_DTO? snapshotUpdate = context.GetSnapshotEntityUpdate?.Invoke();
        if (snapshotUpdate == null) return;

        DateTime baseTime = snapshotUpdate.EffectiveTime ?? DateTime.UtcNow;
        update.EffectiveTime = baseTime;
        snapshotUpdate.EffectiveTime = baseTime.AddMilliseconds(10);
    }

    private static bool HasPendingResourceUsage(
        ICollection<MaterialUsage_DTO>? materialUsages,
        ICollection<MiscellaneousUsage_DTO>? miscUsages)
    {
        // A null collection counts as empty.
        return (materialUsages?.Count ?? 0) > 0 || (miscUsages?.Count ?? 0) > 0;
    }

    private static async Task<ICollection<MaterialUsage_DTO>?> FilterPendingMaterialUsagesAsync(
        DataContext dc,
        ICollection<MaterialUsage_DTO>? usages,
        CancellationToken ct)
    {
        return await FilterPendingResourceUsagesAsync<MaterialUsage, MaterialUsage_DTO>(dc, usages, ct);
    }

    private static async Task<ICollection<MiscellaneousUsage_DTO>?> FilterPendingMiscellaneousUsagesAsync(
        DataContext dc,
        ICollection<MiscellaneousUsage_DTO>? usages,
        CancellationToken ct)
    {
        return await FilterPendingResourceUsagesAsync<MiscellaneousUsage, MiscellaneousUsage_DTO>(dc, usages, ct);
    }

    private static async Task<ICollection<Activity_DTO>?> FilterPendingActivitiesAsync(
        DataContext dc,
        ICollection<Activity_DTO>? activities,
        CancellationToken ct)
    {
        if (activities == null) return null;

        // An activity counts as stored once its local row is synced; one without a local row is
        // still pending.
        List<string?> uuids = activities.Select(it => it.Uuid).Where(it => it != null).ToList();
        HashSet<string?> synced = (await dc.Set<Activity>()
            .Where(it => uuids.Contains(it.Uuid) && (it.SyncId != null || it.SyncStatus != DataSyncStatus.Default))
            .Select(it => it.Uuid)
            .ToListAsync(ct)).ToHashSet();
        // Example: input UUIDs A, B, C and one null UUID; A has a local row with a sync id, B a
        // row with default status and no sync id, C no row. The result is B, C and the null-UUID
        // activity, in input order. An empty input gives an empty list, which TrySplitAsync treats
        // as nothing pending.
        return activities.Where(it => it.Uuid == null || !synced.Contains(it.Uuid)).ToList();
    }

    private static async Task<ICollection<TDto>?> FilterPendingResourceUsagesAsync<TEntity, TDto>(
        DataContext dc,
        ICollection<TDto>? usages,
        CancellationToken ct)
        where TEntity : ResourceUsage
        where TDto : ResourceUsage_DTO
    {
        // Null input returns null rather than an empty list. The ResourceUsage constraint supplies
        // the Uuid, SyncId and SyncStatus members the query reads.
        if (usages == null) return null;

        // Same rule as for activities: a usage whose local row is synced is left out.
        List<string?> uuids = usages.Select(it => it.Uuid).Where(it => it != null).ToList();
        HashSet<string?> synced = (await dc.Set<TEntity>()
            .Where(it => uuids.Contains(it.Uuid) && (it.SyncId != null || it.SyncStatus != DataSyncStatus.Default))
            .Select(it => it.Uuid)
            .ToListAsync(ct)).ToHashSet();
        return usages.Where(it => it.Uuid == null || !synced.Contains(it.Uuid)).ToList();
    }

    private static bool IsValidationError(HttpStatusCodeException exception)
    {
        // A null exception does not match the pattern and gives false.
        return exception?.StatusCode is
            HttpStatusCode.BadRequest or
            HttpStatusCode.Conflict or
            HttpStatusCode.UnprocessableEntity;
    }
}
