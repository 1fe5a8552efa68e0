namespace LordaLin.Imms.Services;

/// <summary>
/// Keeps the server session alive while a long data load or synchronization runs; started and
/// stopped around that work.
/// </summary>
public interface ISessionKeepAliveService : IBackgroundService
{
}
