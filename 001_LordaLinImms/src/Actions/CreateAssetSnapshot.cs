using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

///<inheritdoc/>
public sealed class CreateAssetSnapshot : AssetEditSnapshot<AssetCreate>
{
    /// <inheritdoc/>
    public override string Description => $"Create Asset with UUID: {Action?.Entity?.Uuid}";
}
