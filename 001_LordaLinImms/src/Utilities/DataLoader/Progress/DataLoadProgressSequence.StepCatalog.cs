/*
 * Defines ordered data-load progress sequences and maps each step to a label and a 1-based
 * position. A static catalog holds one definition per step, and each label is a function of
 * DataLoadProgressTokens, so it can depend on the contract name or the load-all-devices flag.
 * FromSteps looks each step up in that catalog, while the public constructor accepts definitions
 * directly. Both paths reject duplicate steps and freeze a step-to-definition map and a
 * step-to-index map. Lookups throw for any step outside the sequence.
 */
using System.Collections.Frozen;

namespace LordaLin.Imms.Utilities.DataLoader.Progress;

public static class DataLoadProgressSequenceSustainmentMyWork
{
    /// <summary>
    /// These 22 steps give TotalSteps 22, with LoadingAssignedWork at index 1 and
    /// ResolvingWorkForms at index 22. A step listed twice or missing from the catalog makes
    /// FromSteps throw while this field is initialized.
    /// </summary>
    public static readonly DataLoadProgressSequence Sequence = DataLoadProgressSequence.FromSteps(
    [
        DataLoadProgressStep.LoadingAssignedWork,
        DataLoadProgressStep.LoadingCases,
        DataLoadProgressStep.LoadingCaseUpdates,
        DataLoadProgressStep.LoadingWorkTicketUpdates,
        DataLoadProgressStep.LoadingContractSpecificData,
        DataLoadProgressStep.SynchronizingStaticData,
        DataLoadProgressStep.LoadingAllDevicesOrRemovingRevokedDevices,
        DataLoadProgressStep.RemovingDeletedAssets,
        DataLoadProgressStep.RemovingDeletedCases,
        DataLoadProgressStep.LoadingAssets,
        DataLoadProgressStep.LoadingAssetSpares,
        DataLoadProgressStep.LoadingLocations,
        DataLoadProgressStep.LoadingPmTaskResults,
        DataLoadProgressStep.LoadingActivities,
        DataLoadProgressStep.LoadingUnavailableScheduleBlocks,
        DataLoadProgressStep.LoadingDrawingSetsAndDrawings,
        DataLoadProgressStep.LoadingDeviceData,
        DataLoadProgressStep.LoadingDrawingDeviceMappings,
        DataLoadProgressStep.LoadingAccModels,
        DataLoadProgressStep.LoadingDrawingDeviceTransitions,
        DataLoadProgressStep.GeneratingDeviceBorderColorCache,
        DataLoadProgressStep.ResolvingWorkForms
    ]);
}

public static class DataLoadProgressSequenceUserCases
{
    /// <summary>
    /// This shorter sequence runs RefreshingUserPermissions as step 1 through LoadingDeviceData as
    /// step 4 of 4. A step outside it, such as LoadingCases, makes GetDefinition and GetStepIndex
    /// throw.
    /// </summary>
    public static readonly DataLoadProgressSequence Sequence = DataLoadProgressSequence.FromSteps(
    [
        DataLoadProgressStep.RefreshingUserPermissions,
        DataLoadProgressStep.LoadingAssignedWork,
        DataLoadProgressStep.LoadingLocations,
        DataLoadProgressStep.LoadingDeviceData
    ]);
}

/// <summary>
/// Values a label function may read when a label is produced. Among the catalog entries, only
/// LoadingContract reads ContractName and only LoadingAllDevicesOrRemovingRevokedDevices reads
/// LoadAllDevices. No catalog label reads ContractIndex or ContractCount.
/// </summary>
public readonly record struct DataLoadProgressTokens
{
    public string? ContractName { get; init; }

    public int ContractIndex { get; init; }

    public int ContractCount { get; init; }

    public bool LoadAllDevices { get; init; }
}

/// <summary>
/// Pairs a step with a label function. The label is computed from the tokens on each call, so one
/// definition serves every contract.
/// </summary>
public sealed record DataLoadProgressStepDefinition(
    DataLoadProgressStep Step,
    Func<DataLoadProgressTokens, string> StepLabel)
{
    /// <summary>
    /// The message is evaluated once, when Create is called, and the returned function ignores the
    /// tokens. This differs from the function overload, whose body runs each time a label is
    /// requested.
    /// </summary>
    public static DataLoadProgressStepDefinition Create(DataLoadProgressStep step, string message) =>
        new(step, _ => message);

    /// <summary>
    /// Keeps the caller's function unchanged, so the label can vary with the tokens.
    /// </summary>
    public static DataLoadProgressStepDefinition Create(
        DataLoadProgressStep step,
        Func<DataLoadProgressTokens, string> message) =>
        new(step, message);
}

public sealed class DataLoadProgressSequence
{
    /// <summary>
    /// Gives constant-time lookup of a step's definition. It is frozen because the sequence never
    /// changes after construction.
    /// </summary>
    private readonly FrozenDictionary<DataLoadProgressStep, DataLoadProgressStepDefinition> stepToDefinition;
    /// <summary>
    /// Positions are 1-based: the first step maps to 1 and the last maps to TotalSteps.
    /// </summary>
    private readonly FrozenDictionary<DataLoadProgressStep, int> stepToIndex;

    /// <summary>
    /// Used only by FromSteps, which has already checked for duplicates and frozen both maps.
    /// </summary>
    private DataLoadProgressSequence(
        IReadOnlyList<DataLoadProgressStepDefinition> steps,
        FrozenDictionary<DataLoadProgressStep, DataLoadProgressStepDefinition> stepToDefinition,
        FrozenDictionary<DataLoadProgressStep, int> stepToIndex)
    {
        Steps = steps;
        this.stepToDefinition = stepToDefinition;
        this.stepToIndex = stepToIndex;
    }

    /// <summary>
    /// Builds a sequence from step identifiers, taking each definition from the catalog and keeping
    /// the order given.
    /// </summary>
    public static DataLoadProgressSequence FromSteps(IEnumerable<DataLoadProgressStep> steps)
    {
        ArgumentNullException.ThrowIfNull(steps);

        var orderedSteps = new List<DataLoadProgressStepDefinition>();
        var definitions = new Dictionary<DataLoadProgressStep, DataLoadProgressStepDefinition>();
        var indexes = new Dictionary<DataLoadProgressStep, int>();
        var index = 0;

        foreach (var step in steps)
        {
            // Incremented before use, so the first step gets 1, matching the index + 1 used by the
            // public constructor.
            index++;
            // A repeated step throws with a message naming it, before Dictionary.Add can fail. For
            // example, A, B, A fails on the third item.
            if (definitions.ContainsKey(step))
            {
                throw new InvalidOperationException(
                    $"Progress step '{step}' appears more than once in the configured sequence.");
            }

            // Throws if the catalog has no entry for the step, so every step in a sequence built
            // here has a label.
            var definition = DataLoadProgressStepCatalog.Get(step);
            orderedSteps.Add(definition);
            definitions.Add(step, definition);
            indexes.Add(step, index);
        }

        // An empty input yields zero steps and empty maps, after which every lookup throws.
        return new DataLoadProgressSequence(
            orderedSteps,
            definitions.ToFrozenDictionary(),
            indexes.ToFrozenDictionary());
    }

    /// <summary>
    /// Accepts caller-supplied definitions that need not come from the catalog. Null entries and
    /// duplicate steps throw.
    /// </summary>
    public DataLoadProgressSequence(IEnumerable<DataLoadProgressStepDefinition> steps)
    {
        ArgumentNullException.ThrowIfNull(steps);

        // Materialized once, so the input is enumerated a single time and Steps keeps the caller's
        // order.
        var orderedSteps = steps.ToList();
        var definitions = new Dictionary<DataLoadProgressStep, DataLoadProgressStepDefinition>(orderedSteps.Count);
        var indexes = new Dictionary<DataLoadProgressStep, int>(orderedSteps.Count);

        for (var index = 0; index < orderedSteps.Count; index++)
        {
            // Catches a null item up front, before it can fail on reading definition.Step.
            var definition = orderedSteps[index] ??
                             throw new InvalidOperationException(
                                 "Progress step definitions must not contain null values.");
            var step = definition.Step;

            // A false result means a second definition for the same step. It is rejected even if
            // its label function differs.
            if (!definitions.TryAdd(step, definition))
            {
                throw new InvalidOperationException(
                    $"Progress step '{step}' appears more than once in the configured sequence.");
            }

            // The loop index is 0-based, so adding 1 matches the positions from FromSteps: the
            // third definition gets 3.
            indexes.Add(step, index + 1);
        }

        Steps = orderedSteps;
        this.stepToDefinition = definitions.ToFrozenDictionary();
        this.stepToIndex = indexes.ToFrozenDictionary();
    }

    public IReadOnlyList<DataLoadProgressStepDefinition> Steps { get; }

    /// <summary>
    /// This equals the number of distinct steps, because duplicates are rejected during
    /// construction.
    /// </summary>
    public int TotalSteps => Steps.Count;

    /// <summary>
    /// Throws instead of returning null, so callers must ask only for steps that belong to this
    /// sequence.
    /// </summary>
    public DataLoadProgressStepDefinition GetDefinition(DataLoadProgressStep step)
    {
        if (stepToDefinition.TryGetValue(step, out var definition))
        {
            return definition;
        }

        throw new InvalidOperationException($"Progress step '{step}' is not in the configured sequence.");
    }

    /// <summary>
    /// Returns the 1-based position. In the user-cases sequence, LoadingLocations gives 3 because
    /// RefreshingUserPermissions and LoadingAssignedWork come first.
    /// </summary>
    public int GetStepIndex(DataLoadProgressStep step)
    {
        if (stepToIndex.TryGetValue(step, out var index))
        {
            return index;
        }

        throw new InvalidOperationException($"Progress step '{step}' is not in the configured sequence.");
    }
}

/// <summary>
/// Supplies the labels that FromSteps attaches to step identifiers. It defines more steps than
/// either fixed sequence uses, such as LoadingOpenWork, LoadingContract and LoadingOpenCases.
/// </summary>
public static class DataLoadProgressStepCatalog
{
    /// <summary>
    /// Built once, when the class is first used. That happens during initialization of the first
    /// fixed sequence, because FromSteps calls Get.
    /// </summary>
    private static readonly FrozenDictionary<DataLoadProgressStep, DataLoadProgressStepDefinition> Definitions =
        CreateDefinitions();

    /// <summary>
    /// A step without an entry throws here, which stops FromSteps from building a sequence that
    /// contains it.
    /// </summary>
    public static DataLoadProgressStepDefinition Get(DataLoadProgressStep step)
    {
        if (Definitions.TryGetValue(step, out var definition))
        {
            return definition;
        }

        throw new InvalidOperationException(
            $"Progress step '{step}' does not have a configured definition.");
    }

    /// <summary>
    /// Entries are set through the indexer, so a repeated key would silently keep the last one
    /// rather than throw; each key here appears once and matches its definition's Step.
    /// LoadingAllDevicesOrRemovingRevokedDevices picks its label from tokens.LoadAllDevices.
    /// LoadingContract appends a space, the contract name and "...", so a null ContractName leaves
    /// just the resource text, the space and the dots. The three drawing-set steps share one label.
    /// Entries with a lambda that ignores the tokens read their resource each time a label is
    /// requested.
    /// </summary>
    private static FrozenDictionary<DataLoadProgressStep, DataLoadProgressStepDefinition> CreateDefinitions() =>
        new Dictionary<DataLoadProgressStep, DataLoadProgressStepDefinition>
        {
            [DataLoadProgressStep.RefreshingUserPermissions] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.RefreshingUserPermissions,
                AppResources.RefreshingUserPermissions),
            [DataLoadProgressStep.LoadingAssignedWork] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingAssignedWork,
                AppResources.LoadingAssignedWorkStepLabel),
            [DataLoadProgressStep.LoadingOpenWork] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingOpenWork,
                AppResources.LoadingOpenWorkStepLabel),
            [DataLoadProgressStep.LoadingCases] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingCases,
                AppResources.LoadingColonCases),
            [DataLoadProgressStep.LoadingCaseUpdates] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingCaseUpdates,
                AppResources.LoadingColonCaseUpdates),
            [DataLoadProgressStep.LoadingWorkTicketUpdates] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingWorkTicketUpdates,
                AppResources.LoadingColonWorkTicketUpdates),
            [DataLoadProgressStep.LoadingAllDevicesOrRemovingRevokedDevices] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingAllDevicesOrRemovingRevokedDevices,
                tokens => tokens.LoadAllDevices
                    ? AppResources.LoadingAllDevicesStepLabel
                    : AppResources.RemovingRevokedDevicesStepLabel),
            [DataLoadProgressStep.SynchronizingStaticData] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.SynchronizingStaticData,
                AppResources.SynchronizingStaticData),
            [DataLoadProgressStep.RemovingDeletedAssets] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.RemovingDeletedAssets,
                AppResources.RemovingDeletedAssets),
            [DataLoadProgressStep.RemovingDeletedCases] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.RemovingDeletedCases,
                AppResources.RemovingDeletedCases),
            [DataLoadProgressStep.LoadingAssets] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingAssets,
                AppResources.LoadingAssets),
            [DataLoadProgressStep.LoadingAssetSpares] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingAssetSpares,
                AppResources.LoadingAssetSpares),
            [DataLoadProgressStep.LoadingLocations] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingLocations,
                AppResources.LoadingLocations),
            [DataLoadProgressStep.LoadingActivities] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingActivities,
                AppResources.LoadingActivities),
            [DataLoadProgressStep.LoadingContractSpecificData] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingContractSpecificData,
                AppResources.LoadingContractSpecificData),
            [DataLoadProgressStep.LoadingDrawingSetsAndDrawingsBeforeContractData] =
                DataLoadProgressStepDefinition.Create(
                    DataLoadProgressStep.LoadingDrawingSetsAndDrawingsBeforeContractData,
                    AppResources.LoadingDrawingSetsAndDrawings),
            [DataLoadProgressStep.LoadingDrawingSetsAndDrawingsAfterLocations] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingDrawingSetsAndDrawingsAfterLocations,
                AppResources.LoadingDrawingSetsAndDrawings),
            [DataLoadProgressStep.LoadingDrawingSetsAndDrawings] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingDrawingSetsAndDrawings,
                AppResources.LoadingDrawingSetsAndDrawings),
            [DataLoadProgressStep.LoadingContract] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingContract,
                tokens => AppResources.LoadingContract + " " + tokens.ContractName + "..."),
            [DataLoadProgressStep.LoadingContractByCategory] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingContractByCategory,
                _ => AppResources.LoadingContractsStepLabel),
            [DataLoadProgressStep.LoadingDeviceData] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingDeviceData,
                AppResources.LoadingDeviceData),
            [DataLoadProgressStep.LoadingAccModels] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingAccModels,
                AppResources.LoadingAccModels),
            [DataLoadProgressStep.LoadingDrawingDeviceMappings] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingDrawingDeviceMappings,
                AppResources.LoadingDrawingDeviceMappings),
            [DataLoadProgressStep.LoadingDrawingDeviceTransitions] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingDrawingDeviceTransitions,
                AppResources.LoadingDrawingDeviceTransitions),
            [DataLoadProgressStep.GeneratingDeviceBorderColorCache] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.GeneratingDeviceBorderColorCache,
                AppResources.GeneratingDeviceBorderColorCache),
            [DataLoadProgressStep.GeneratingDrawingDownloads] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.GeneratingDrawingDownloads,
                AppResources.GeneratingDrawingDownloads),
            [DataLoadProgressStep.ResolvingWorkForms] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.ResolvingWorkForms,
                AppResources.ResolvingWorkForms),
            [DataLoadProgressStep.LoadingPmTaskResults] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingPmTaskResults,
                AppResources.LoadingPmTaskResults),
            [DataLoadProgressStep.LoadingUnavailableScheduleBlocks] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingUnavailableScheduleBlocks,
                AppResources.LoadingUnavailableScheduleBlocks),
            [DataLoadProgressStep.LoadingProductionCells] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingProductionCells,
                _ => AppResources.LoadingProductionCellsStepLabel),
            [DataLoadProgressStep.LoadingFormTasks] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingFormTasks,
                _ => AppResources.LoadingFormTasksStepLabel),
            [DataLoadProgressStep.LoadingTasks] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingTasks,
                _ => AppResources.LoadingTasksStepLabel),
            [DataLoadProgressStep.LoadingUpdatedDevices] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingUpdatedDevices,
                _ => AppResources.LoadingUpdatedDevicesStepLabel),
            [DataLoadProgressStep.LoadingDeviceTransitions] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingDeviceTransitions,
                AppResources.LoadingColon + " " + AppResources.Device_Transitions + AppResources.Ellipsis),
            [DataLoadProgressStep.LoadingOpenCases] = DataLoadProgressStepDefinition.Create(
                DataLoadProgressStep.LoadingOpenCases,
                AppResources.LoadingColonCases + AppResources.Ellipsis),
        }.ToFrozenDictionary();
}
