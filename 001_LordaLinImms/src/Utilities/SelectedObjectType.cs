/*
 * Lists kinds of selected object, with explicit values from 0 to 4.
 */
namespace LordaLin.Imms.Utilities
{
    public enum SelectedObjectType
    {
        Device = 0,
        Component = 1,
        Link = 2,
        Case = 3,
        DeviceTask = 4,
    }
}
