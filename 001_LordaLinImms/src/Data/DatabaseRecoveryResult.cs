namespace LordaLin.Imms.Data;

/// <summary>
/// Represents the result of a database recovery attempt.
/// </summary>
public sealed class DatabaseRecoveryResult
{
     /// <summary>
     /// Gets a value indicating whether the recovery operation was successful.
     /// </summary>
     public bool RecoverySuccessful { get; init; }

     /// <summary>
     /// Gets the recovery strategy that was attempted.
     /// </summary>
     public RecoveryStrategy StrategyUsed { get; init; }

     /// <summary>
     /// Gets a message describing the recovery outcome.
     /// </summary>
     public string Message { get; init; } = string.Empty;

     /// <summary>
     /// Gets a value indicating whether a full re-sync is required after recovery.
     /// </summary>
     public bool RequiresFullSync { get; init; }
}
