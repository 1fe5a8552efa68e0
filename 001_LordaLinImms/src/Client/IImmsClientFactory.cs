/*
 * Creates an ImmsClient for a server URI and exposes a disposable client pool.
 */
namespace LordaLin.Imms.Client;

public interface IImmsClientFactory : IDisposable
{
    IImmsClientPool ClientPool { get; }

    ImmsClient NewImmsClient(Uri serverUri);
}
