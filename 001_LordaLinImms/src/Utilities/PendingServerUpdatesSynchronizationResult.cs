namespace LordaLin.Imms.Utilities;

/// <summary>
/// Result of an attempt to wait for pending feedback uploads to be sent to the server.
/// </summary>
/// <param name="Succeeded">
/// Indicates whether every pending upload is settled. <c>True</c> when the feedback queue is either empty
/// (no remaining feedback jobs) or blocked (all remaining jobs are in a non-runnable state - crash loop,
/// persistent failure, validation error). <c>False</c> when at least one runnable job is still waiting.
/// </param>
/// <param name="RecoveredCrashLoopJob">
/// <c>True</c> when the wait resolved the session's own pending crash-loop job (recovery prompt fired
/// and surfaced a job the session was waiting on). The caller typically uses this to suppress
/// follow-through UI. <c>False</c> when no crash-loop job affected the wait.
/// </param>
public sealed record PendingServerUpdatesSynchronizationResult(bool Succeeded,
    bool RecoveredCrashLoopJob);
