/*
 * Exposes the user profile and session that a model works under.
 */
namespace LordaLin.Imms.Models
{
    public interface IHasUserSession
    {
        UserProfile UserProfile { get; }
        UserSession UserSession { get; }
    }
}
