/*
 * An IUserProfileImporter that imports nothing: every call completes at once with false.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public sealed class NullUserProfileImporter : IUserProfileImporter
{
    public Task<bool> Import(Stream container, CancellationToken ct) => Task.FromResult(false);
}
