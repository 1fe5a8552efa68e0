/*
 * Snapshot type for a PM task update; Description labels it with the task entity's name and id,
 * printing empty text for null parts.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using PMTaskUpdate = LordaLin.Imms.Client.PMTaskUpdate;

namespace LordaLin.Imms.Actions;

public sealed class CreatePmTaskUpdateSnapshot : PmTaskUpdateSnapshot<PMTaskUpdate>
{
    public override string Description
        => $"PM Task Update: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}
