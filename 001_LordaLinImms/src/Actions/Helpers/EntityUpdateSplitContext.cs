using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Helpers;

/// <summary>
/// Encapsulates the context needed to handle entity updates both full and partial.
/// </summary>
/// <param name="DataContext">The data context for database operations.</param>
/// <param name="Logger">The logger instance for logging.</param>
/// <param name="LogPrefix">The prefix to use for log messages.</param>
/// <param name="GetTemplateAction">Function to get the template action by ID.</param>
/// <param name="CloneAction">Function to clone an action (e.g., CaseAction.Clone()).</param>
/// <param name="GetEntityUpdate">Function to get the entity update from an action.</param>
/// <param name="GetSnapshotEntityUpdate">Function to get the entity update from the snapshot.</param>
/// <param name="StripSnapshotAction">Action to strip the executing snapshot's action.</param>
/// <param name="ResetActionIdentifiers">Action to reset action identifiers (e.g., Id = 0).</param>
/// <param name="SendPartialUpdateAsync">Function to send partial update to server.</param>
/// <param name="EnableSingleActivityRequests">When true, failed multi-activity uploads are retried one activity at a time.</param>
internal sealed record EntityUpdateSplitContext<TAction>(
    DataContext DataContext,
    ILogger Logger,
    string LogPrefix,
    Func<TAction> GetTemplateAction,
    Func<TAction, TAction> CloneAction,
    Func<TAction, ImmsEntityUpdate_DTO> GetEntityUpdate,
    Func<ImmsEntityUpdate_DTO> GetSnapshotEntityUpdate,
    Action StripSnapshotAction,
    Action<TAction> ResetActionIdentifiers,
    Func<TAction, CancellationToken, Task> SendPartialUpdateAsync,
    bool EnableSingleActivityRequests = true)
    where TAction : class;
