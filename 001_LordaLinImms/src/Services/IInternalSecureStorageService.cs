/*
 * Stores LoginParameters under an sid string and reads them back by the same key, asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Services
{
    public interface IInternalSecureStorageService
    {
        Task SetLoginParameterAsync(string sid, LoginParameters loginParameters, CancellationToken ct = default);
        Task<LoginParameters> GetLoginParameterAsync(string sid, CancellationToken ct = default);
    }
}
