/*
 * Declares an async factory that builds an IDataLoader from a DataLoadConfiguration.
 */
namespace LordaLin.Imms.Utilities.DataLoader
{
    public interface IDataLoaderFactory
    {
        Task<IDataLoader> NewDataLoader(DataLoadConfiguration configuration, CancellationToken ct = default);
    }
}
