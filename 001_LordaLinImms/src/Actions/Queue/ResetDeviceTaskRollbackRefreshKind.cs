/*
 * Three refresh kinds numbered 0 to 2; None is the default value.
 */
namespace LordaLin.Imms.Actions.Queue;

internal enum ResetDeviceTaskRollbackRefreshKind
{
    None,
    PreserveData,
    ClearDataTaskStatusConflict
}
