/*
 * Lists, in order, the progress steps the plan factory picks for by-assignment loads with the
 * MyWork sub-type. It matches the AllWork list except that LoadingUserCases follows LoadingCases
 * and LoadingDrawingDeviceTransitions is absent.
 */
namespace LordaLin.Imms.Utilities.DataLoader.Progress;

public static class DataLoadProgressSequenceSustainmentMyWork
{
    /// <summary>
    /// No multi-contract layout is keyed to this instance, so the step formatter shows each step as
    /// its index in this list over the sequence total. Moving or adding a step therefore shifts the
    /// percentage of every later step.
    /// </summary>
    public static readonly DataLoadProgressSequence Sequence = DataLoadProgressSequence.FromSteps([
        DataLoadProgressStep.LoadingOpenWork,
        DataLoadProgressStep.LoadingCases,
        DataLoadProgressStep.LoadingUserCases,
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
        DataLoadProgressStep.GeneratingDeviceBorderColorCache,
        DataLoadProgressStep.ResolvingWorkForms,
        ]);
}
