/*
 * Lifecycle of a queued job, from new through running to completed, canceled or failed.
 */
namespace LordaLin.Imms.Services
{
    public enum JobState
    {
        New,
        Queued,
        Running,
        Completed,
        Canceled,
        Failed
    }
}
