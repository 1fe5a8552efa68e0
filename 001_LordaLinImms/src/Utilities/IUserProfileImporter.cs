/*
 * Declares importing a user profile from a stream, returning a bool.
 */
namespace LordaLin.Imms.Utilities;

public interface IUserProfileImporter
{
    Task<bool> Import(Stream container, CancellationToken ct = default);
}
