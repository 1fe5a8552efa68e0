/*
 * Lists the kinds of bulk action activity for devices and cases, valued 0 to 4.
 */
namespace LordaLin.Imms.ViewModels;

public enum BulkActionActivityType
{
    DeviceUpdate = 0,
    DeviceTransition = 1,
    DeviceTaskCompletion = 2,
    CaseUpdate = 3,
    CaseTransition = 4
}
