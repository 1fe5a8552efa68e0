namespace LordaLin.Imms.Actions;

/// <summary>
/// Snapshot for a case creation action, described by name and UUID since no server id exists yet.
/// </summary>
public sealed class CreateCaseSnapshot : CaseUpdateSnapshot<SRCreate>
{
	/// <summary>
	/// This is a one-sentence description that will be used to populate logs.
	/// </summary>
	public override string Description => $"Create Case: {Action?.Entity?.Name} with UUID: {Action?.Entity?.Uuid}";
}
