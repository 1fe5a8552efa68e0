/*
 * Classifies a preset band result as success, out of range, or invalid.
 */
namespace LordaLin.Imms.Utilities;

public enum SnapOnWrenchPresetBandKind
{
    Success,
    OutOfRange,
    Invalid
}
