/*
 * Declares a data loader with an async load and a flag for deleting the local database before
 * sync.
 */
namespace LordaLin.Imms.Utilities.DataLoader
{
    public interface IDataLoader
    {
        bool DeleteLocalDatabaseBeforeSync { get; }
        Task LoadDataAsync(CancellationToken ct = default);
    }
}
