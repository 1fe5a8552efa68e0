/*
 * Lists the steps a data load can report progress for; IDataLoadProgressFormatter.Format takes one
 * as its step argument. Several names place a step relative to others, such as drawing sets and
 * drawings loaded before contract data or after locations.
 */
namespace LordaLin.Imms.Utilities.DataLoader.Progress
{
    /// <summary>
    /// Every member has an explicit value, running contiguously from 0 to 34. Renumbering one would
    /// change which step an existing integer stands for, so a new step takes the next free number.
    /// </summary>
    public enum DataLoadProgressStep
    {
        RefreshingUserPermissions = 0,
        LoadingAssignedWork = 1,
        LoadingOpenWork = 2,
        LoadingCases = 3,
        LoadingCaseUpdates = 4,
        LoadingWorkTicketUpdates = 5,
        LoadingAllDevicesOrRemovingRevokedDevices = 6,
        SynchronizingStaticData = 7,
        RemovingDeletedAssets = 8,
        RemovingDeletedCases = 9,
        LoadingAssets = 10,
        LoadingAssetSpares = 11,
        LoadingLocations = 12,
        LoadingActivities = 13,
        LoadingContractSpecificData = 14,
        LoadingDrawingSetsAndDrawingsBeforeContractData = 15,
        LoadingContract = 16,
        LoadingDrawingSetsAndDrawingsAfterLocations = 17,
        LoadingDeviceData = 18,
        LoadingAccModels = 19,
        LoadingDrawingDeviceMappings = 20,
        LoadingDrawingDeviceTransitions = 21,
        GeneratingDeviceBorderColorCache = 22,
        GeneratingDrawingDownloads = 23,
        ResolvingWorkForms = 24,
        LoadingPmTaskResults = 25,
        LoadingUnavailableScheduleBlocks = 26,
        LoadingDrawingSetsAndDrawings = 27,
        LoadingContractByCategory = 28,
        LoadingProductionCells = 29,
        LoadingFormTasks = 30,
        LoadingTasks = 31,
        LoadingUpdatedDevices = 32,
        LoadingDeviceTransitions = 33,
        LoadingOpenCases = 34,
    }
}
