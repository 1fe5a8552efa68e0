namespace LordaLin.Imms.Actions.Queue;

/// <summary>
/// Distinguishes which context-owned collection tracks an uploaded file.
/// </summary>
public enum EntityUpdateUploadedFileModelType
{
    /// <summary>
    /// Explicit numbers keep each member's value fixed if members are reordered.
    /// </summary>
    CustomFieldFile = 0,
    UpdateFile = 1,
}
