/*
 * Combines rotation direction (clockwise, counterclockwise or both) with the lock enabled or
 * disabled.
 */
namespace LordaLin.Imms.Utilities;

public enum SnapOnWrenchPresetDirectionAndLock
{
    ClockwiseLockDisabled,
    CounterClockwiseLockDisabled,
    BothLockDisabled,
    ClockwiseLockEnabled,
    CounterClockwiseLockEnabled,
    BothLockEnabled
}
