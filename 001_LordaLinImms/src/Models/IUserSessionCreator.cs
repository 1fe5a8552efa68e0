/*
 * Builds a UserSession asynchronously from the identity and server data in IUserSessionData.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Models
{
    public interface IUserSessionCreator
    {
        Task<UserSession> NewUserSessionAsync(IUserSessionData sessionData, CancellationToken ct = default);
    }
}
