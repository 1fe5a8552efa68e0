/*
 * Snapshot of a queued case update. Its description appends the case name, which is left empty
 * when Action or Entity is null.
 */
using LordaLin.Imms.Client;
using SRUpdate = LordaLin.Imms.Client.SRUpdate;

namespace LordaLin.Imms.Actions;

public sealed class CreateCaseUpdateSnapshot : CaseUpdateSnapshot<SRUpdate>
{
	public override string Description => "Case Update: " + Action?.Entity?.Name;
}
