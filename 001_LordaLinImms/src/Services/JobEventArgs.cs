using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Services
{
    /// <summary>
    /// Arguments for queue job lifecycle notifications.
    /// </summary>
    /// <typeparam name="TJob">Type of the queued job object.</typeparam>
    public class JobEventArgs<TJob> : EventArgs
    {
        public JobEventArgs(TJob job, JobState state, Exception? exception = null)
        {
            // A null job is rejected, so handlers can rely on Job being set. The state and the
            // exception are taken as they are given.
            Job = job ?? throw new ArgumentNullException(nameof(job));
            State = state;
            // The exception is expected only for failed jobs; for other states it is left null.
            Exception = exception;
        }

        /// <summary>
        /// Job currently being started, finished, or failed.
        /// </summary>
        public TJob Job { get; }

        /// <summary>
        /// Runtime state associated with this notification.
        /// </summary>
        public JobState State { get; }

        /// <summary>
        /// Failure cause for failed jobs; otherwise <c>null</c>.
        /// </summary>
        public Exception? Exception { get; }
    }
}
