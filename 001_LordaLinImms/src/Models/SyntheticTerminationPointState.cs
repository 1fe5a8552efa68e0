/*
 * Progress of a synthetic termination point: not started, in progress or done.
 */
namespace LordaLin.Imms.Models
{
    public enum SyntheticTerminationPointState
    {
        NotStarted,
        InProgress,
        Done,
    }
}
