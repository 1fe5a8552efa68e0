/*
 * Describes an asset transit update by its entity and transition names, tolerating missing parts.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

public sealed class CreateAssetTransitSnapshot : AssetUpdateSnapshot<AssetTransit>
{
    public override string Description => $"Asset Update: {Action?.Entity?.Name}, Transition: {Action?.EntityTransition?.Name}";
}
