namespace LordaLin.Imms.ViewModels;

/// <summary>The kind of entity a bulk action changes.</summary>
public enum BulkActionEntity
{
    Device,
    Case,
}
