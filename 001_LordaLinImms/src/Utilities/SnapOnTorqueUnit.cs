/*
 * Lists the torque units, each with an explicit value from 0 to 6.
 */
namespace LordaLin.Imms.Utilities;

public enum SnapOnTorqueUnit
{
    FootPound = 0,
    InchPound = 1,
    NewtonMeter = 2,
    KilogramCentimeter = 3,
    KilogramMeter = 4,
    InchOunce = 5,
    CentiNewtonMeter = 6
}
