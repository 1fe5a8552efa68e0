/*
 * Declares async session setup from session data and a user DTO that defaults to null.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities
{
    public interface IUserSessionManager
    {
        Task InitializeSessionAsync(IUserSessionData sessionData, User_DTO? user = null, CancellationToken ct = default);
    }
}
