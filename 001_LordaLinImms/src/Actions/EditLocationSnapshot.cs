/*
 * Queued location edit; its description reads name and ID from the entity.
 */
namespace LordaLin.Imms.Actions;

public sealed class EditLocationSnapshot : LocationUpdateSnapshot<LocationEdit>
{
    public override string Description => $"Edit Location: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}
