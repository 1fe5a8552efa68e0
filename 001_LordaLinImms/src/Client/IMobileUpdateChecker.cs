/*
 * Runs a cancellable asynchronous update check that returns no result.
 */
namespace LordaLin.Imms.Client;

public interface IMobileUpdateChecker
{
    Task CheckForUpdate(CancellationToken ct = default);
}
