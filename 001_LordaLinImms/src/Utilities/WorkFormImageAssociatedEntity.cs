/*
 * Names the entity a work form image belongs to, with explicit values 0 to 3.
 */
namespace LordaLin.Imms.Utilities;

public enum WorkFormImageAssociatedEntity
{
    DeviceTask = 0,
    PmTask = 1,
    SrFormTask = 2,
    WtFormTask = 3,
}
