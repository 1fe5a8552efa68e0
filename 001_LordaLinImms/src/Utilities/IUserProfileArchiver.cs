/*
 * Declares archiving a profile by Guid with optional options, returning a nullable bool.
 */
namespace LordaLin.Imms.Utilities;

public interface IUserProfileArchiver
{
    Task<bool?> Archive(Guid id, UserProfileArchiveOptions? options = null, CancellationToken ct = default);
}
