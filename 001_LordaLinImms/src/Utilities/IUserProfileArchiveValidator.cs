/*
 * Declares async validation of a user profile archive read from a stream, returning a bool.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public interface IUserProfileArchiveValidator
{
    Task<bool> Validate(Stream container, CancellationToken ct);
}
