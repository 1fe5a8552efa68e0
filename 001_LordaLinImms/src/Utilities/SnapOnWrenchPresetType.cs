/*
 * Lists the eight preset types with implicit values, from Torque first to Tam last.
 */
namespace LordaLin.Imms.Utilities;

public enum SnapOnWrenchPresetType
{
    Torque,
    Angle,
    TorqueThenAngle,
    TorqueAndAngle,
    PrevailingTorque,
    TrackMode,
    Audit,
    Tam
}
