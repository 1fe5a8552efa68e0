/*
 * Outcomes when torque is missing: not required, go back, complete anyway or manual entry.
 */
namespace LordaLin.Imms.Utilities
{
    public enum BteMissingTorqueDecision
    {
        NotRequired = 0,
        GoBack = 1,
        CompleteAnyway = 2,
        ManualEntry = 3
    }
}
