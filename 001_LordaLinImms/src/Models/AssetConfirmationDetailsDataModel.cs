/*
 * Wraps confirmation details with an optional asset sync id and whether resetting the confirmation
 * is allowed.
 */
namespace LordaLin.Imms.Models;

public sealed class AssetConfirmationDetailsDataModel
{
    public long? AssetSyncId { get; init; }
    public AssetConfirmationDetailsModel Model { get; init; } = null!;
    public bool CanResetAssetConfirmation { get; init; }
}
