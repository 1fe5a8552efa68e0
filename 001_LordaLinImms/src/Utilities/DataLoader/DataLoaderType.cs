/*
 * Enumerates the nine data loader kinds, each with an explicit value from 0 through 8.
 */
namespace LordaLin.Imms.Utilities.DataLoader
{
    public enum DataLoaderType
    {
        Contract = 0,
        ByAssignment = 1,
        ByCategory = 2,
        UserCases = 3,
        ProductionCell = 4,
        ByProfile = 5,
        BySpecificTails = 6,
        Shell = 7,
        ProductionWorker = 8,
    }
}
