/*
 * Acquires a client for a server URI given a factory delegate, and releases it.
 */
namespace LordaLin.Imms.Client;

public interface IImmsClientPool : IDisposable
{
    ImmsClient AcquireClient(Uri serverUri, Func<ImmsClient> factory);
    void ReleaseClient(ImmsClient client);
}
