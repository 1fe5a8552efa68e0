namespace LordaLin.Imms.ViewModels;

/// <summary>The update form field a scanned barcode fills in.</summary>
public enum UpdateFormBarcodeScanFields
{
    ExternalNumber,
}
