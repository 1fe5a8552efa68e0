/*
 * Names the entity a bulk action targets: Device 0 or Case 1.
 */
namespace LordaLin.Imms.ViewModels;

public enum BulkActionEntity
{
    Device = 0,
    Case = 1,
}
