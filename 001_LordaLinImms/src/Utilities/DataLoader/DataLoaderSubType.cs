/*
 * Enumerates the two data loader subtypes, AllWork and MyWork, fixed at 0 and 1.
 */
namespace LordaLin.Imms.Utilities.DataLoader
{
    public enum DataLoaderSubType
    {
        AllWork = 0,
        MyWork = 1,
    }
}
