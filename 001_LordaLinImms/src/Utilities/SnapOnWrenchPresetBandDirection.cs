/*
 * Tells which way a preset band is missed: above the maximum or below the minimum.
 */
namespace LordaLin.Imms.Utilities;

public enum SnapOnWrenchPresetBandDirection
{
    AboveMax,
    BelowMin
}
