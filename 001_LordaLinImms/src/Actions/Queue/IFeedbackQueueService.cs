/*
 * Declares a queue service for feedback jobs and the unit of work that commits one. Enqueue takes
 * a FeedbackModel and returns a FeedbackJob, and CreatedIssueKey passes on a string key.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;

namespace LordaLin.Imms.Actions.Queue;

/// <summary>
/// Interface for unit of work instances that can be committed.
/// </summary>
public interface IFeedbackAction
{
    long FeedbackJobId { set; }

    string? RemoteIssueKey { get; }

    Task Commit(Data.DataContext dc, CancellationToken ct = default);
}

public interface IFeedbackQueueService
    : IQueueService<FeedbackJob>,
        IBackgroundService,
        ISessionScopedService
{
    event EventHandler<string>? CreatedIssueKey;

    Task<FeedbackJob> Enqueue<TAction>(FeedbackModel model, CancellationToken ct = default);
}
