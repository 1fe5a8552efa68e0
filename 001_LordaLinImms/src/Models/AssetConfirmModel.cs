/*
 * Carries an asset's id with its confirmation flag and optional date.
 */
namespace LordaLin.Imms.Models;

public sealed class AssetConfirmModel
{
    public long AssetId { get; set; }
    public bool IsConfirmed { get; set; }
    public DateTime? ConfirmedDate { get; set; }
}
