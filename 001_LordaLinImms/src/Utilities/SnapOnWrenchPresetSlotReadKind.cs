/*
 * Gives the outcome of reading a preset slot: occupied, empty, end of list, or failure.
 */
namespace LordaLin.Imms.Utilities;

public enum SnapOnWrenchPresetSlotReadKind
{
    Occupied,
    Empty,
    EndOfList,
    Failure
}
