/*
 * Snapshot for a PM task native form submission, whose description names the task and its id.
 */
namespace LordaLin.Imms.Actions;

public sealed class SubmitPmTaskNativeFormSnapshot : PmTaskUpdateSnapshot<PMTaskSubmitNativeForm>
{
    /// <inheritdoc cref="IDescribable.Description"/>
    public override string Description => $"PM Task Submit Native Form: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}
