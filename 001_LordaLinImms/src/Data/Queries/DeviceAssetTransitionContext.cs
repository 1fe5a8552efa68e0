namespace LordaLin.Imms.Data.Queries
{
    /// <summary>
    /// Provides contextual information for querying device assets during a device type transition.
    /// </summary>
    /// <param name="AssetId">The unique identifier of the asset to retrieve details for, or null if there is none.</param>
    /// <param name="SupportsAssets">Indicates whether the device type supports asset management.</param>
    public sealed record DeviceAssetTransitionContext(long? AssetId, bool SupportsAssets);
}
