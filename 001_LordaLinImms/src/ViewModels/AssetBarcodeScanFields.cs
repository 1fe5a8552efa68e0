using LordaLin.Imms.Client;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Available fields in the <see cref="BarcodeScanResult"/> data object.
/// </summary>
public enum AssetBarcodeScanFields
{
    /// <summary>
    /// Explicit values for barcode fields.
    /// </summary>
    SerialNumber = 0,
    Tag = 1,
    CostCode = 2,
    JobNumber = 3
}
