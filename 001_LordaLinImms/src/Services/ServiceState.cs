/*
 * Lifecycle of a background service, from created through running to disposed.
 */
namespace LordaLin.Imms.Services
{
    public enum ServiceState
    {
        Created,
        Starting,
        Running,
        Stopping,
        Stopped,
        Failed,
        Disposed
    }
}
