/*
 * Which devices off-sheet references cover: all devices, selected devices or a single device.
 */
namespace LordaLin.Imms.Models
{
    public enum OffSheetReferenceScope
    {
        AllDevices = 0,
        SelectedDevices = 1,
        SingleDevice = 2
    }
}
