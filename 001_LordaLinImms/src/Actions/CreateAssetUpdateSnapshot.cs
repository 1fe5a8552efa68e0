using AssetUpdate = LordaLin.Imms.Client.AssetUpdate;
namespace LordaLin.Imms.Actions;

/// <summary>
/// Snapshot type that pairs an asset update action with its update records for queuing.
/// </summary>
public sealed class CreateAssetUpdateSnapshot : AssetUpdateSnapshot<AssetUpdate>
{
	/// <summary>
	/// This is a one-sentence description that will be used to populate logs.
	/// </summary>
	public override string Description => $"Asset Update: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}
