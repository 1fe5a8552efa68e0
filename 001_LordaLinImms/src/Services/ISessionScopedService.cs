namespace LordaLin.Imms.Services
{
    /// <summary>
    /// A background service that lives with the user session: it is started once the session's
    /// data is in place and stopped when the session ends (logout, profile switch, database reset).
    /// </summary>
    public interface ISessionScopedService : IBackgroundService
    {
    }
}
