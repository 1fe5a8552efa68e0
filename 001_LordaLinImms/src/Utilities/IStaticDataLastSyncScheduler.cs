/*
 * Declares a scheduler that runs a callback after a due time and can be stopped.
 */
namespace LordaLin.Imms.Utilities
{
    public interface IStaticDataLastSyncScheduler
    {
        void Schedule(TimeSpan dueTime, Action callback);
        void Stop();
    }
}
