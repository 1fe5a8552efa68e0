/*
 * A background service that runs TJob jobs. It exposes the queued and running jobs, a pending
 * count and a blocked flag, and it raises events when the queue or a job's state changes.
 */
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Services
{
    public interface IQueueService<TJob> : IBackgroundService
    {
        event EventHandler<EventArgs> QueueChanged;
        event EventHandler<JobEventArgs<TJob>> JobStateChanged;

        IEnumerable<TJob> QueuedJobs { get; }
        IEnumerable<TJob> RunningJobs { get; }
        int PendingJobsCount { get; }
        bool IsQueueBlocked { get; }
    }
}
