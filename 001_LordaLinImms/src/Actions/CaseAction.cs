/*
 * Loads, through a shared session cache, the records a case-scoped action needs: the record for
 * CaseId, the state machine linked to its contract and category, the transitions out of its
 * current state, and the form task-set template with its task template links. Callers usually read
 * the record with GetCaseAsync, resolve the machine with GetCaseMachineAsync, then pass both to
 * the transition and template lookups. Each cached query is keyed by this type, the method name
 * and its arguments, so calls with equal arguments share one entry. Queries load without change
 * tracking, except template loads whose tracking mode the caller chooses.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public abstract class CaseAction : FormTaskEntityAction
{
    /// <summary>
    /// Passed on to the custom field action that HasMissingCustomFieldsAsync runs; the constructor
    /// rejects null.
    /// </summary>
    protected readonly IFileManager FileManager;

    protected CaseAction(IFileManager fileManager)
    {
        FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    }

    public required long CaseId { get; init; }

    /// <summary>
    /// The cache key holds only CaseId, so every instance with the same CaseId shares one entry.
    /// Contract, Category, State with its Logicals, and Assigned with its User are included because
    /// the lookups below read them.
    /// </summary>
    protected Task<SR?> GetCaseAsync(DbContext dc, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(CaseAction), nameof(GetCaseAsync), CaseId),
            entry =>
            {
                entry.WithProlongedExpiration();
                return dc.Set<SR>()
                    .Include(it => it.Contract)
                    .Include(it => it.Category)
                    .Include(it => it.State).ThenInclude(it => it.Logicals)
                    .Include(it => it.Assigned).ThenInclude(it => it.User)
                    .AsNoTrackingWithIdentityResolution()
                    .FirstOrDefaultAsync(it => it.Id == CaseId, ct);
            });
    }

    public static async Task<SRStateMachine?> GetCaseMachineAsync(DbContext dc, SR? @case, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(@case);
        // Without both a contract and a category there is no pair to look up a machine link by, so
        // the result is null instead of an exception.
        if (@case.Contract == null || @case.Category == null)
        {
            return null;
        }

        var link = await GetStateMachineLinkAsync(dc, @case.Contract.Id, @case.Category.Id, ct);
        return link?.Machine;
    }

    public static async Task<bool> IsCaseMachineAsync(DbContext dc, SR? @case, CancellationToken ct)
    {
        return await GetCaseMachineAsync(dc, @case, ct) != null;
    }

    /// <summary>
    /// A null machine is passed on as id 0.
    /// </summary>
    protected static Task<List<SRMachineTransition>> GetTransitionsAsync(DbContext dc, SR @case, SRStateMachine? machine, CancellationToken ct, bool includeAll = false)
    {
        return GetTransitionsAsync(dc, @case.State.Id, machine?.Id ?? 0, includeAll, ct);
    }

    protected static async Task<List<SRMachineTransition>> GetAllowedTransitionsAsync(DbContext dc, SR @case, User user, SRStateMachine? machine, CancellationToken ct)
    {
        // Always asks for the filtered set (includeAll false), then keeps only the transitions the
        // user may create on this case.
        var transitions = await GetTransitionsAsync(dc, @case.State.Id, machine?.Id ?? 0, false, ct);
        return transitions.Where(it => user.CanCreateCaseTransition(@case, it)).ToList();
    }

    /// <summary>
    /// Returns true when any required field, in any group the custom field action returns for this
    /// transition, has no stored value with the same attribute id. For example, with required
    /// attributes 5 and 7 and stored values only for 5, the result is true.
    /// </summary>
    protected async Task<bool> HasMissingCustomFieldsAsync(DataContext dc, CaseCustomFieldsEntity customFieldsEntity, SRMachineTransition transition, CancellationToken ct)
    {
        var customFieldValues = await customFieldsEntity.GetCustomFieldValuesAsync(dc, ct);

        var getCustomFieldsAction = new GetEntityCustomFieldsAction<CaseCustomFieldsEntity>
        {
            Entity = customFieldsEntity,
            UserSyncId = UserId,
            FileManager = FileManager,
            Transition = transition
        };

        var groupCustomFieldsMap = (await getCustomFieldsAction.Execute(dc, ct)).GroupTypeMap;
        // The group map is flattened, so a field counts as missing whatever group it sits in.
        return groupCustomFieldsMap
            .SelectMany(x => x.Value)
            .Where(customField => customField.IsRequired)
            .Any(customField => customFieldValues.All(it => it.AttributeId != customField.TypeAttributeModel.Attribute.Id));
    }

    public static async Task<List<TaskSetEntityStateTaskTemplateLink>> GetFormTaskSetTaskTemplateLinksAsync(DbContext dc, SR @case, SRStateMachine? machine, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(@case);
        var taskSetTemplate = await GetFormTaskSetTemplateAsync(dc, @case, machine, ct: ct);
        // No machine, or no template found, gives an empty list instead of null.
        if (taskSetTemplate == null)
        {
            return [];
        }

        return await GetFormTaskSetTaskTemplateLinksAsync(dc, [taskSetTemplate.Id], ct);
    }

    /// <summary>
    /// A template reached through the case's existing task set wins. Only when the case has none
    /// does it fall back to the template for the contract and machine pair. A null machine gives
    /// null before either lookup runs.
    /// </summary>
    public static async Task<SRFormTaskSetTemplate?> GetFormTaskSetTemplateAsync(DbContext dc, SR @case, SRStateMachine? machine, DataEntityExtensions.ChangeTrackingType changeTrackingType = DataEntityExtensions.ChangeTrackingType.NoTrackingWithIdentityResolution, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(@case);
        if (machine == null)
        {
            return null;
        }

        var taskSetTemplateId = await GetTaskSetTemplateIdAsync(dc, @case.Id, ct);
        if (taskSetTemplateId.HasValue)
        {
            return await GetFormTaskSetTemplateAsync(dc, taskSetTemplateId.Value, changeTrackingType, ct);
        }

        // The fallback reads @case.Contract.Id directly.
        return await GetFormTaskSetTemplateAsync(dc, @case.Contract.Id, machine.Id, changeTrackingType, ct);
    }


    /// <summary>
    /// Builds a label from the first name found in this order: transition target, update state, the
    /// passed state, then the not-available text. A reason, an expected release time or both are
    /// appended in parentheses, with the time in the MM/dd/yy HH:mm format. With no update record
    /// only the passed state's name is returned, which may be null.
    /// </summary>
    public static string? GetStatusName(SRStateUpdateRecord? stateUpdate, SRState? state = null, bool includeExpectedReleaseDate = true)
    {
        if (stateUpdate == null)
        {
            return state?.Name;
        }

        var sb = new System.Text.StringBuilder();
        sb.Append(stateUpdate.Transition?.Target?.Name ?? stateUpdate.State?.Name ?? state?.Name ?? AppResources.NSlashA);
        // With a reason and an expected release that is to be shown, both go in one bracket.
        // Otherwise the next branches add only the reason, or only the time.
        if (stateUpdate.Reason != null && includeExpectedReleaseDate && stateUpdate.ExpectedRelease.HasValue)
        {
            sb.Append($" ({stateUpdate.Reason.Name ?? AppResources.NSlashA}, {AppResources.Till} {stateUpdate.ExpectedRelease.Value.ToString("MM/dd/yy HH:mm")})");
        }
        else if (stateUpdate.Reason != null)
        {
            sb.Append($" ({stateUpdate.Reason.Name ?? AppResources.NSlashA})");
        }
        else if (includeExpectedReleaseDate && stateUpdate.ExpectedRelease.HasValue)
        {
            sb.Append($" ({AppResources.Till} {stateUpdate.ExpectedRelease.Value.ToString("MM/dd/yy HH:mm")})");
        }

        return sb.ToString();
    }
    /// <summary>
    /// Finds the template id of the task set joined to a form task of this case. The result is null
    /// when no row matches.
    /// </summary>
    public static Task<long?> GetTaskSetTemplateIdAsync(DbContext dc, long caseId, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(CaseAction), nameof(GetTaskSetTemplateIdAsync), caseId),
            entry =>
            {
                entry.WithProlongedExpiration();
                // The query takes the first matching row and does not sort, so no order among
                // several form tasks is set.
                return (from srFormTask in dc.Set<SRFormTask>()
                        where srFormTask.SrId == caseId
                        join taskSet in dc.Set<TaskSet>() on srFormTask.TaskSetId equals taskSet.Id
                        select taskSet)
                    .Select(it => it.TaskSetTemplateId)
                    .FirstOrDefaultAsync(ct);
            });
    }

    /// <summary>
    /// Matches on both category and contract. Machine is included because GetCaseMachineAsync
    /// returns link.Machine.
    /// </summary>
    private static Task<SRStateMachineLink?> GetStateMachineLinkAsync(DbContext dc, long contractId, long categoryId, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(CaseAction), nameof(GetStateMachineLinkAsync), contractId, categoryId),
            entry =>
            {
                entry.WithProlongedExpiration();
                return dc.Set<SRStateMachineLink>()
                    .Include(it => it.Machine)
                    .AsNoTrackingWithIdentityResolution()
                    .FirstOrDefaultAsync(it => it.CategoryId == categoryId && it.ContractId == contractId, ct);
            });
    }

    /// <summary>
    /// includeAll is part of the cache key, so the filtered and full lists are cached apart.
    /// </summary>
    private static Task<List<SRMachineTransition>> GetTransitionsAsync(DbContext dc, long stateId, long machineId, bool includeAll, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(CaseAction), nameof(GetTransitionsAsync), stateId, machineId, includeAll),
            entry =>
            {
                entry.WithProlongedExpiration();
                return dc.Set<SRMachineTransition>()
                    .GetTransitions(stateId, machineId, includeAll)
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct);
            });
    }

    private static Task<List<TaskSetEntityStateTaskTemplateLink>> GetFormTaskSetTaskTemplateLinksAsync(DbContext dc, IReadOnlyCollection<long> taskSetTemplateIds, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(CaseAction), nameof(GetFormTaskSetTaskTemplateLinksAsync), string.Join(':', taskSetTemplateIds.OrderBy(static it => it))),
            entry =>
            {
                entry.WithProlongedExpiration();
                return dc.Set<TaskSetEntityStateTaskTemplateLink>()
                    .GetTaskSetTaskTemplateLinks(taskSetTemplateIds)
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct);
            });
    }

    private static Task<SRFormTaskSetTemplate?> GetFormTaskSetTemplateAsync(DbContext dc, long taskSetTemplateId, DataEntityExtensions.ChangeTrackingType changeTrackingType, CancellationToken ct)
    {
        // A zero-value tracking mode skips the cache and always queries. Any other mode uses an
        // entry keyed only by the template id.
        if (changeTrackingType == default(DataEntityExtensions.ChangeTrackingType))
        {
            return DoGetFormTaskSetTemplateNoCacheAsync(dc, taskSetTemplateId, changeTrackingType, ct);
        }

        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(CaseAction), nameof(GetFormTaskSetTemplateAsync), taskSetTemplateId),
            entry =>
            {
                entry.WithProlongedExpiration();
                return DoGetFormTaskSetTemplateNoCacheAsync(dc, taskSetTemplateId, changeTrackingType, ct);
            });
    }

    private static Task<SRFormTaskSetTemplate?> DoGetFormTaskSetTemplateNoCacheAsync(DbContext dc, long taskSetTemplateId, DataEntityExtensions.ChangeTrackingType changeTrackingType, CancellationToken ct)
    {
        return dc.Set<SRFormTaskSetTemplate>()
            .GetDetails()
            .WithChangeTrackingEnabled(changeTrackingType)
            .FirstOrDefaultAsync(it => it.Id == taskSetTemplateId, ct);
    }

    /// <summary>
    /// Shares the caching rule of the id-based overload, with the key built from contract and
    /// machine.
    /// </summary>
    private static Task<SRFormTaskSetTemplate?> GetFormTaskSetTemplateAsync(DbContext dc, long contractId, long machineId, DataEntityExtensions.ChangeTrackingType changeTrackingType, CancellationToken ct)
    {
        if (changeTrackingType == default(DataEntityExtensions.ChangeTrackingType))
        {
            return DoGetFormTaskSetTemplateNoCacheAsync(dc, contractId, machineId, changeTrackingType, ct);
        }

        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(CaseAction), nameof(GetFormTaskSetTemplateAsync), contractId, machineId),
            entry =>
            {
                entry.WithProlongedExpiration();
                return DoGetFormTaskSetTemplateNoCacheAsync(dc, contractId, machineId, changeTrackingType, ct);
            });
    }

    private static Task<SRFormTaskSetTemplate?> DoGetFormTaskSetTemplateNoCacheAsync(DbContext dc, long contractId, long machineId, DataEntityExtensions.ChangeTrackingType changeTrackingType, CancellationToken ct)
    {
        return dc.Set<SRFormTaskSetTemplate>()
            .GetDetails()
            .WithChangeTrackingEnabled(changeTrackingType)
            .FirstOrDefaultAsync(it => it.StateMachine.Id == machineId && it.Contract.Id == contractId && it.Disabled != true, ct);
    }
}
