using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

///<inheritdoc/>
public sealed class CreateActivitySnapshot : ActivityUpdateSnapshot<ActivityCreate>
{
    /// <inheritdoc/>
    public override string Description => $"Create Activity: with UUID: {Action?.Entity?.Uuid}";
}
