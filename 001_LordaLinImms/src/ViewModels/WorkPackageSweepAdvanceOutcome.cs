namespace LordaLin.Imms.ViewModels;

/// <summary>The result of moving a work package sweep to its next target.</summary>
public enum WorkPackageSweepAdvanceOutcome
{
    TargetReady,
    AlreadyStarted,
    Deferred,
    NoPlan,
    NoRemainingTargets,
    Stale,
}
