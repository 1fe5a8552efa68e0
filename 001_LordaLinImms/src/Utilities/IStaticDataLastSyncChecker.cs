/*
 * Declares an async check of when static data was last synchronized.
 */
namespace LordaLin.Imms.Utilities
{
    public interface IStaticDataLastSyncChecker
    {
        Task Check(CancellationToken ct = default);
    }
}
