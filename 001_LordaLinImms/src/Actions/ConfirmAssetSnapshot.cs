/*
 * Describes a queued asset confirmation by its action's asset name and ID, blank when absent.
 */
using System;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

public sealed class ConfirmAssetSnapshot : EntityUpdateSnapshot<AssetConfirm>
{
    public override string Description => $"Confirm Asset: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}
