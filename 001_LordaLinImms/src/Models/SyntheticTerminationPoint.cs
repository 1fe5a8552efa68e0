/*
 * Describes one termination endpoint in the synthetic timeline as init-only data, and maps a task
 * status to the point's display state.
 */
using JetBrains.Annotations;

using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

/// <summary>
/// One termination endpoint in the synthetic timeline.
/// </summary>
[PublicAPI]
public sealed class SyntheticTerminationPoint
{
    public long TaskId { get; init; }
    public string? Conductor { get; init; }
    public string? Label { get; init; }
    public long SetNumber { get; init; }
    public SyntheticTerminationCategory Category { get; init; }
    public SyntheticTerminationLandingType LandingType { get; init; }
    public SyntheticTerminationBarPosition? BarPosition { get; init; }
    public SyntheticTerminationPointState State { get; init; }

    /// <summary>
    /// Completion is checked before progress, so a status that meets both checks maps to Done. A
    /// status that passes neither check maps to NotStarted.
    /// </summary>
    public static SyntheticTerminationPointState MapState(TaskStatus? status)
    {
        if (status.IsCompleted())
        {
            return SyntheticTerminationPointState.Done;
        }

        if (status.IsInProgress())
        {
            return SyntheticTerminationPointState.InProgress;
        }

        return SyntheticTerminationPointState.NotStarted;
    }
}
