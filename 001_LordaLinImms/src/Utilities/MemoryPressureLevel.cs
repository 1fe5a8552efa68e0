/*
 * Orders memory pressure levels with implicit values, from Normal at 0 up to Critical at 3.
 */
namespace LordaLin.Imms.Utilities
{
    public enum MemoryPressureLevel
    {
        Normal,
        Medium,  // Level 1
        High,    // Level 2
        Critical // Level 3
    }
}
