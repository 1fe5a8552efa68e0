namespace LordaLin.Imms.Utilities;

using System;

/// <summary>
/// Immutable tracking outcome for one preview frame.
/// </summary>
public sealed record CameraScannerDecision(
    CameraScannerTargetState State,
    string? TargetCandidateId,
    double Progress,
    CameraScannerSelection? Selection = null )
{
    /// <summary>
    /// Default search decision with no target or progress.
    /// </summary>
    public static CameraScannerDecision None { get; } = new(
        CameraScannerTargetState.None,
        TargetCandidateId: null,
        Progress: 0 );
}
