namespace LordaLin.Imms.Utilities.DataLoader.Progress;

#if PROGRESS_STEP_COPY // one-of-several copy: DataLoadProgressStep.cs holds the steps the loaders and sequences name
/// <summary>
/// Defines the workflows that later need to be processed by the progress indicator.
///
/// IMPORTANT:
/// This list describes the *steps* (workflows). Individual tasks/operations inside a step are not necessarily tracked.
///
/// A progress step represents a logical workflow stage for UI presentation and may execute multiple internal
/// operations (including recursion or inner loops), even with a single observable progress update.
///
/// CRITICAL CONTRACT:
/// Progress sequences may repeat step keys intentionally (for example, multi-contract ALL-loads run the
/// per-contract workflow once per contract). Consumers MUST treat each emitted step as a unique UI event:
/// using "first occurrence" indexing will cause progress percentages to go backwards.
/// </summary>
public enum DataLoadProgressStep
{
    /// <summary>
    /// Optional: An admin user who is not in any user group must assume the data loader groups of whom they manage.
    /// </summary>
    EnsureImpersonatingUserHasSameDataLoaderGroup = 0,

    /// <summary>
    /// Synchronizing static data: contract types, case status types, statuses, supervisors, activity liens.
    /// </summary>
    SynchronizingStaticData,

    /// <summary>
    /// Removing deleted assets.
    /// </summary>
    RemovingDeletedAssets,

    /// <summary>
    /// Removing deleted cases.
    /// </summary>
    RemovingDeletedCases,

    /// <summary>
    /// Loading contract-related data.
    /// </summary>
    LoadingContract,

    /// <summary>
    /// Loading drawing sets and drawings.
    /// </summary>
    LoadingDrawingSetsAndDrawings,

    /// <summary>
    /// Loading drawing sets and drawings (before contract-specific data is downloaded).
    /// </summary>
    LoadingDrawingSetsAndDrawingsBeforeContractData,

    /// <summary>
    /// Loading drawing sets and drawings (after locations are synchronized).
    /// </summary>
    LoadingDrawingSetsAndDrawingsAfterLocations,

    /// <summary>
    /// Loading contract-specific data (supervisors, priorities, case status types, statuses, contract activity liens, field activity categories, field activities).
    /// </summary>
    LoadingContractSpecificData,

    /// <summary>
    /// Loading ACC models.
    /// </summary>
    LoadingAccModels,

    /// <summary>
    /// Loading devices.
    /// </summary>
    LoadingDeviceData,

    /// <summary>
    /// Loading device transition metadata.
    /// </summary>
    LoadingDeviceTransitions,

    /// <summary>
    /// Generating device border color cache / contract gradient cache.
    /// </summary>
    GeneratingDeviceBorderColorCache,

    /// <summary>
    /// Generating drawing downloads (local data later consumed by Drawings/DrawingTasksManager).
    /// </summary>
    GeneratingDrawingDownloads,

    /// <summary>
    /// Loading drawing-device mappings.
    /// </summary>
    LoadingDrawingDeviceMappings,

    /// <summary>
    /// Loading production cells.
    /// </summary>
    LoadingProductionCells,

    /// <summary>
    /// Loading form-task containers (the contract-scoped task unit), separate from individual tasks.
    /// </summary>
    LoadingFormTasks,

    /// <summary>
    /// Loading tasks.
    /// </summary>
    LoadingTasks,

    /// <summary>
    /// Loading locations.
    /// </summary>
    LoadingLocations,

    /// <summary>
    /// Loading and removing devices that no longer have cycle counts.
    /// </summary>
    LoadingUpdatedDevices,

    /// <summary>
    /// Loading cases based on category tags.
    /// </summary>
    LoadingContractByCategory,

    /// <summary>
    /// Loading open work (by assignment).
    /// </summary>
    LoadingOpenWork,

    /// <summary>
    /// Loading cases (by assignment).
    /// </summary>
    LoadingCases,

    /// <summary>
    /// Loading open case updates.
    /// </summary>
    LoadingCaseUpdates,

    /// <summary>
    /// Loading open work ticket updates.
    /// </summary>
    LoadingWorkTicketUpdates,

    /// <summary>
    /// Loading and removing devices that don't belong to any contract.
    /// </summary>
    LoadingAllDevicesOrRemovingRevokedDevices,

    /// <summary>
    /// Loading assets.
    /// </summary>
    LoadingAssets,

    /// <summary>
    /// Loading asset spares.
    /// </summary>
    LoadingAssetSpares,

    /// <summary>
    /// Loading PM task results.
    /// </summary>
    LoadingPmTaskResults,

    /// <summary>
    /// Loading activities.
    /// </summary>
    LoadingActivities,

    /// <summary>
    /// Loading unavailable schedule blocks.
    /// </summary>
    LoadingUnavailableScheduleBlocks,

    /// <summary>
    /// Loading device transitions (used in Sustainment All Work mode).
    /// </summary>
    LoadingDrawingDeviceTransitions,

    /// <summary>
    /// Loading user cases (by assignment, my work mode).
    /// </summary>
    LoadingUserCases,

    /// <summary>
    /// Loading open cases (production workloads).
    /// </summary>
    LoadingOpenCases,

    /// <summary>
    /// Resolve work forms.
    /// </summary>
    ResolvingWorkForms
}
#endif

/// <summary>
/// This is the shortest sequence: category cases, then device data. It has no multi-contract
/// layout, so it always uses plain indexing.
/// </summary>
public static class DataLoadProgressSequenceCaseByCategory
{
    public static readonly DataLoadProgressSequence Sequence = DataLoadProgressSequence.FromSteps([
        DataLoadProgressStep.LoadingContractByCategory,
        DataLoadProgressStep.LoadingDeviceData,
        ]);
}

/// <summary>
/// Progress sequence for loading a full contract file/state.
///
/// IMPORTANT:
/// Multi-contract ALL-loads run this per-contract workflow once per contract in the list, so step keys
/// repeat within a single load operation.
///
/// UI formatters MUST NOT assume "step key appears once" semantics or rely on "first occurrence index" mapping.
///
/// The ordering BELOW is the canonical per-contract workflow order. Any other ordering
/// (for example, case pipelines or sustainment flows) belongs to other sequences.
/// </summary>
public static class DataLoadProgressSequenceContract
{
    /// <summary>
    /// The order here must match ContractMultiContractLayout: a prefix of 3 steps, 4 per-contract
    /// steps (drawings before contract data through drawings after locations), and 8 suffix steps.
    /// Reordering one without the other breaks the totalized progress.
    /// </summary>
    public static readonly DataLoadProgressSequence Sequence = DataLoadProgressSequence.FromSteps([
        DataLoadProgressStep.SynchronizingStaticData,
        DataLoadProgressStep.RemovingDeletedAssets,
        DataLoadProgressStep.RemovingDeletedCases,

        DataLoadProgressStep.LoadingDrawingSetsAndDrawingsBeforeContractData,
        DataLoadProgressStep.LoadingContract,
        DataLoadProgressStep.LoadingLocations,
        DataLoadProgressStep.LoadingDrawingSetsAndDrawingsAfterLocations,
        DataLoadProgressStep.LoadingContractSpecificData,
        DataLoadProgressStep.LoadingAccModels,
        DataLoadProgressStep.LoadingDeviceData,

        DataLoadProgressStep.LoadingActivities,

        DataLoadProgressStep.LoadingDrawingDeviceMappings,

        DataLoadProgressStep.GeneratingDeviceBorderColorCache,
        DataLoadProgressStep.GeneratingDrawingDownloads,

        DataLoadProgressStep.ResolvingWorkForms,
        ]);
}

/// <summary>
/// Progress sequence for production-cell workflow loads.
///
/// IMPORTANT:
/// For multi-contract ALL-loads, the executor runs the per-contract workflow once per contract in the list,
/// so step keys repeat across the entire load operation.
///
/// UI formatters MUST NOT assume "step key appears once" semantics or rely on "first occurrence index" mapping.
/// </summary>
public static class DataLoadProgressSequenceProductionCell
{
    /// <summary>
    /// The order here must match ProductionCellMultiContractLayout: 3 prefix steps, 6 per-contract
    /// steps from LoadingProductionCells through drawings after locations, and 9 suffix steps. The
    /// formatter's totals depend on those counts.
    /// </summary>
    public static readonly DataLoadProgressSequence Sequence = DataLoadProgressSequence.FromSteps([
        DataLoadProgressStep.SynchronizingStaticData,
        DataLoadProgressStep.RemovingDeletedAssets,
        DataLoadProgressStep.RemovingDeletedCases,

        DataLoadProgressStep.LoadingProductionCells,
        DataLoadProgressStep.LoadingFormTasks, // contract-scoped form-task containers
        DataLoadProgressStep.LoadingTasks,
        DataLoadProgressStep.LoadingUpdatedDevices,
        DataLoadProgressStep.LoadingLocations,
        DataLoadProgressStep.LoadingDrawingSetsAndDrawingsAfterLocations,

        DataLoadProgressStep.LoadingContractSpecificData,
        DataLoadProgressStep.LoadingDeviceData,

        DataLoadProgressStep.LoadingDeviceTransitions,

        DataLoadProgressStep.LoadingDrawingDeviceMappings,

        DataLoadProgressStep.LoadingAccModels,
        DataLoadProgressStep.LoadingOpenCases,

        DataLoadProgressStep.GeneratingDeviceBorderColorCache,
        DataLoadProgressStep.GeneratingDrawingDownloads,

        DataLoadProgressStep.ResolvingWorkForms,
        ]);
}

/// <summary>
/// This sequence runs static data and deletions after the open-work and case loads, unlike the
/// contract flows. It has no multi-contract layout, so each step is shown by its position in this
/// list.
/// </summary>
public static class DataLoadProgressSequenceSustainmentAllWork
{
    public static readonly DataLoadProgressSequence Sequence = DataLoadProgressSequence.FromSteps([
        DataLoadProgressStep.LoadingOpenWork,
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
        DataLoadProgressStep.ResolvingWorkForms,
        ]);
}
