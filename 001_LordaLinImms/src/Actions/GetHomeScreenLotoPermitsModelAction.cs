/*
 * Builds the home-screen section of LOTO permit tiles, one tile per open workflow state, each with
 * the number of matching cases. Execute works through a chain of gates: configured LOTO category
 * names become category IDs, the user needs a safety read permission, and the visible contract IDs
 * must not be empty. Any empty result returns null. The state machines linked to the category and
 * contract pairs give the candidate states, and cases are then counted per state. Every ID-set
 * query is split with SqliteParameterChunker, and partial results are merged in memory.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class GetHomeScreenLotoPermitsModelAction : IDataAction<HomeScreenLotoPermitsModel>
{
  private const string TypeName = nameof(GetHomeScreenLotoPermitsModelAction);

  private readonly ILogger logger = Logging.GetLogger<GetHomeScreenLotoPermitsModelAction>();

  public IHasUserSession? HasUserSession { get; init; }

  /// <summary>
  /// Returns null instead of an empty model whenever a gate fails or no tiles result, so callers
  /// can treat null as "hide the section". The completion log is written only on the success path.
  /// </summary>
  public async Task<HomeScreenLotoPermitsModel?> Execute(DataContext dc, CancellationToken ct = default)
  {
    ArgumentNullException.ThrowIfNull(dc);

    var totalStartTimestamp = Stopwatch.GetTimestamp();

    if (logger.IsEnabled(LogLevel.Information))
      logger.LogInformation("Executing {TypeName} ...", TypeName);

    var lotoCategoryIds = await ResolveLotoCategoryIdsAsync(dc, ct);
    if (lotoCategoryIds.Count == 0)
      return null;

    // With no session, user stays null, which makes HasSafetyPermission return false.
    var user = HasUserSession is null
      ? null
      : await dc.GetUserAsync(HasUserSession, ct);

    if (!HasSafetyPermission(user))
      return null;

    var visibleContractIds = await ContractQueries.GetVisibleContractIdsAsync(dc, ct);
    if (visibleContractIds.Count == 0)
      return null;

    var tiles = await ResolveTilesAsync(dc, lotoCategoryIds, visibleContractIds, ct);

    if (tiles.Count == 0)
      return null;

    if (logger.IsEnabled(LogLevel.Information))
      logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));

    return new HomeScreenLotoPermitsModel
    {
      SectionTitle = AppResources.LotoPermits,
      Tiles = tiles
    };
  }

  /// <summary>
  /// Category names are compared case-insensitively, but only in memory. All non-reference
  /// configuration categories are loaded first, and the names are filtered afterwards.
  /// </summary>
  private static async Task<HashSet<long>> ResolveLotoCategoryIdsAsync(DataContext dc, CancellationToken ct)
  {
    var instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
    // Without this check an unset or blank setting could still produce names from the resolver, so
    // it is enforced here first.
    if (HasExplicitHomeScreenLotoCategoryConfiguration(instanceSetting) is false)
      return [];

    var normalizedLotoCategoryNames = LotoCategoryResolver.GetLotoCategoryNames(instanceSetting)
      .ToHashSet(StringComparer.OrdinalIgnoreCase);

    var categories = await dc.Set<SRCategory>()
      .NonRefOnly()
      .Where(category => category.Type == MaintenanceCategoryType.Configuration)
      .Select(category => new { category.Id, category.Name })
      .AsNoTracking()
      .ToListAsync(ct);

    return categories
      .Where(category => string.IsNullOrWhiteSpace(category.Name) is false && normalizedLotoCategoryNames.Contains(category.Name))
      .Select(category => category.Id)
      .ToHashSet();
  }

  private static bool HasExplicitHomeScreenLotoCategoryConfiguration(InstanceSetting? instanceSetting)
  {
    // A null setting or null LotoSrCategories turns the chain into null, and `== true` maps that
    // to false. For example, " , ,Lockout" gives true, while " , " gives false because both
    // entries are removed.
    return instanceSetting?.LotoSrCategories?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Any(categoryName => string.IsNullOrWhiteSpace(categoryName) is false) == true;
  }

  /// <summary>
  /// Either the all-work or the assigned-work read permission is enough. A user whose Permissions
  /// is null is always rejected.
  /// </summary>
  private static bool HasSafetyPermission(User? user)
  {
    return user?.Permissions is not null
      && (user.HasGlobalPermission(PermissionTypes.MobileClientSafetyAllWork, PermissionMode.Read)
        || user.HasGlobalPermission(PermissionTypes.MobileClientSafetyAssignedWork, PermissionMode.Read));
  }

  private static async Task<IReadOnlyCollection<HomeScreenLotoPermitTileModel>> ResolveTilesAsync(
    DataContext dc,
    HashSet<long> lotoCategoryIds,
    HashSet<long> visibleContractIds,
    CancellationToken ct)
  {
    // States come back already filtered and ordered. The tile list keeps that order.
    var openStates = await ResolveActiveWorkflowStatesAsync(dc, lotoCategoryIds, visibleContractIds, ct);
    if (openStates.Count == 0)
      return [];

    var openStateIds = openStates
      .Select(state => state.Id)
      .ToHashSet();

    var countsByStateId = await ResolveCountsByStateIdAsync(dc, lotoCategoryIds, visibleContractIds, openStateIds, ct);

    return openStates
      .Select(state => new HomeScreenLotoPermitTileModel
      {
        StatusId = state.Id,
        StatusSyncId = state.SyncId ?? default,
        Title = state.Name,
        Count = countsByStateId.GetValueOrDefault(state.Id),
        Color = state.Color.ToArgbColor()
      })
      .ToList();
  }

  /// <summary>
  /// Collects machines linked to any (category, contract) pair. The allowed states are each
  /// machine's default initial state plus the source and target of every enabled transition. Only
  /// states that are neither canceled nor closed are returned.
  /// </summary>
  private static async Task<List<SRState>> ResolveActiveWorkflowStatesAsync(
    DataContext dc,
    HashSet<long> lotoCategoryIds,
    HashSet<long> visibleContractIds,
    CancellationToken ct)
  {
    var machineIds = new HashSet<long>();

    foreach (var categoryChunk in SqliteParameterChunker.Chunk(lotoCategoryIds))
    {
      // The second argument is the number of IDs the enclosing category chunk already binds in the
      // same query.
      foreach (var contractChunk in SqliteParameterChunker.Chunk(visibleContractIds, categoryChunk.Count))
      {
        ct.ThrowIfCancellationRequested();

        var chunkMachineIds = await dc.Set<SRStateMachineLink>()
          .Where(link =>
            link.CategoryId != null
            && categoryChunk.Contains(link.CategoryId!.Value)
            && link.ContractId != null
            && contractChunk.Contains(link.ContractId!.Value)
            && link.MachineId != null)
          .Select(link => link.MachineId!.Value)
          .Distinct()
          .ToListAsync(ct);

        // The same machine can appear in several chunk pairs, so the HashSet removes the
        // duplicates.
        machineIds.UnionWith(chunkMachineIds);
      }
    }

    if (machineIds.Count == 0)
    {
      return [];
    }

    var allowedStateIds = new HashSet<long>();

    foreach (var machineChunk in SqliteParameterChunker.Chunk(machineIds))
    {
      ct.ThrowIfCancellationRequested();

      var chunkInitialStateIds = await dc.Set<SRStateMachine>()
        .Where(machine => machineChunk.Contains(machine.Id) && machine.DefaultInitialStateId != null)
        .Select(machine => machine.DefaultInitialStateId!.Value)
        .ToListAsync(ct);

      allowedStateIds.UnionWith(chunkInitialStateIds);

      // Disabled transitions are skipped, so a state reachable only through them is excluded
      // unless it is an initial state.
      var transitionRows = await dc.Set<SRMachineTransition>()
        .Where(transition =>
          transition.MachineId != null
          && machineChunk.Contains(transition.MachineId!.Value)
          && !transition.Disabled)
        .Select(transition => new TransitionStateIds(transition.SourceId, transition.TargetId))
        .ToListAsync(ct);

      allowedStateIds.UnionWith(transitionRows
        .Where(transition => transition.SourceId != null)
        .Select(transition => transition.SourceId!.Value));
      allowedStateIds.UnionWith(transitionRows
        .Where(transition => transition.TargetId != null)
        .Select(transition => transition.TargetId!.Value));
    }

    if (allowedStateIds.Count == 0)
    {
      return [];
    }

    var states = new List<SRState>();

    foreach (var stateChunk in SqliteParameterChunker.Chunk(allowedStateIds))
    {
      ct.ThrowIfCancellationRequested();

      var chunkStates = await dc.Set<SRState>()
        .Include(state => state.Logicals)
        .Where(state => stateChunk.Contains(state.Id))
        .AsNoTracking()
        .ToListAsync(ct);

      states.AddRange(chunkStates);
    }

    // States with no Order sort last, and ties fall back to Id. For example, Orders 2, null, 1
    // become 1, 2, null.
    return states
      .Where(state => state.IsCanceled is false && state.IsClosed is false)
      .OrderBy(state => state.Order ?? int.MaxValue)
      .ThenBy(state => state.Id)
      .ToList();
  }

  /// <summary>
  /// Counts cases per open state across every category × contract × state chunk combination and
  /// sums the partial results.
  /// </summary>
  private static async Task<Dictionary<long, int>> ResolveCountsByStateIdAsync(
    DataContext dc,
    HashSet<long> lotoCategoryIds,
    HashSet<long> visibleContractIds,
    HashSet<long> openStateIds,
    CancellationToken ct)
  {
    var countsByStateId = new Dictionary<long, int>();

    foreach (var categoryChunk in SqliteParameterChunker.Chunk(lotoCategoryIds))
    {
      foreach (var contractChunk in SqliteParameterChunker.Chunk(visibleContractIds, categoryChunk.Count))
      {
        // The offset is the number of IDs already bound by the category and contract chunks for
        // this query.
        foreach (var stateChunk in SqliteParameterChunker.Chunk(openStateIds, categoryChunk.Count + contractChunk.Count))
        {
          ct.ThrowIfCancellationRequested();

          var chunkCounts = await BuildLotoCaseQuery(dc, categoryChunk, contractChunk)
            .Where(@case => @case.StateId != null && stateChunk.Contains(@case.StateId.Value))
            .GroupBy(@case => @case.StateId!.Value)
            .Select(group => new
            {
              StateId = group.Key,
              Count = group.Count()
            })
            .ToListAsync(ct);

          foreach (var count in chunkCounts)
            countsByStateId[count.StateId] = countsByStateId.GetValueOrDefault(count.StateId) + count.Count;
        }
      }
    }

    return countsByStateId;
  }

  /// <summary>
  /// Returns an unexecuted query of non-reference cases in the given categories and contracts.
  /// Callers add their own state filter and grouping.
  /// </summary>
  private static IQueryable<SR> BuildLotoCaseQuery(
    DataContext dc,
    IReadOnlyCollection<long> lotoCategoryIds,
    IReadOnlyCollection<long> visibleContractIds)
  {
    return dc.Set<SR>()
      .NonRefOnly()
      .Where(@case => @case.CategoryId != null
                      && lotoCategoryIds.Contains(@case.CategoryId!.Value)
                      && @case.ContractId != null
                      && visibleContractIds.Contains(@case.ContractId!.Value));
  }

  /// <summary>
  /// Keeps the transition query's projection to the two nullable endpoint IDs. Rows with nulls are
  /// dropped before they are merged.
  /// </summary>
  private readonly record struct TransitionStateIds(long? SourceId, long? TargetId);
}
