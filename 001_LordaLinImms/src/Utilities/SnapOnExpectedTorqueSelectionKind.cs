/*
 * Describes whether an expected torque is absent, blocked or selected.
 */
namespace LordaLin.Imms.Utilities;

public enum SnapOnExpectedTorqueSelectionKind
{
    Absent,
    Blocked,
    Selected
}
