/*
 * Implements the archiver contract without doing any work; every call immediately yields a null
 * result.
 */
namespace LordaLin.Imms.Utilities;

public sealed class NullUserProfileArchiver : IUserProfileArchiver
{
    public Task<bool?> Archive(Guid id, UserProfileArchiveOptions? options, CancellationToken ct)
    {
        return Task.FromResult<bool?>(null);
    }
}
