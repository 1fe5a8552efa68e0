/*
 * Stores feedback submissions as FeedbackJob rows and commits each one through an action resolved
 * at run time from the type name stored on the job. Enqueue builds and saves the row, raises the
 * New state and hands the job to the inherited queue, whose LoadQueue and RunJob overrides select
 * and run pending rows. CommitJob resolves the action, runs its Commit and then marks the row
 * Committed. On failure it either re-enqueues the job in memory when the network is down, or saves
 * the row as Error. Error rows are loaded again by LoadQueue alongside Queued ones.
 */
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using JobState = LordaLin.Imms.Services.JobState;

namespace LordaLin.Imms.Actions.Queue;

public sealed class FeedbackQueueService : NetworkQueueService<FeedbackJob>, IFeedbackQueueService
{
	private readonly IServiceFactory serviceFactory;

	private readonly IDataActionExecutor dataActionExecutor;

	private readonly IFeedbackActionExecutor feedbackActionExecutor;

	public FeedbackQueueService(
		IServiceFactory serviceFactory,
		IDataActionExecutor dataActionExecutor,
		INetworkStatusMonitor networkStatusMonitor,
		IFeedbackActionExecutor feedbackActionExecutor,
		IEventBus eventBus,
		IBackgroundMonitor backgroundMonitor) : base(networkStatusMonitor, eventBus, backgroundMonitor, 1)
	{
		this.serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
		this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
		this.feedbackActionExecutor = feedbackActionExecutor ?? throw new ArgumentNullException(nameof(feedbackActionExecutor));
	}

	/// <summary>
	/// Raised only after a successful commit, and only when the action reported a non-blank remote
	/// issue key and the job's labels contain the user-initiated label.
	/// </summary>
	public event EventHandler<string>? CreatedIssueKey;

	/// <summary>
	/// The full name of TAction is stored as the job Type and resolved later by LoadAction, so
	/// TAction must be loadable by that name, implement IFeedbackAction and be available from the
	/// service factory.
	/// </summary>
	public async Task<FeedbackJob> Enqueue<TAction>(FeedbackModel model, CancellationToken ct = default)
	{
		if (model == null)
		{
			throw new ArgumentNullException(nameof(model));
		}

		EnsureNotDisposed();

		Type type = typeof(TAction);
		// Created and Updated share one timestamp; Updated later sets the order in which LoadQueue
		// returns rows.
		DateTime date = DateTime.Now;
		FeedbackJob job = new()
		{
			Type = type.GetFullName(),
			Name = model.Name,
			Description = model.Description,
			Files = model.FilesDictionary(),
			Status = FeedbackStatus.Queued,
			Created = date,
			Updated = date
		};

		// The model's own list gets the user-initiated label appended before joining. For example,
		// labels ["ui", "crash"] with user-initiated feedback give "ui|crash|" followed by that
		// label.
		if (model.Labels is { Count: > 0 } labels)
		{
			if (model.UserInitiatedFeedback)
			{
				labels.Add(AppConstants.FeedbackUserInitiatedLabel);
			}

			job.Labels = string.Join('|', labels);
		}
		else if (model.UserInitiatedFeedback)
		{
			job.Labels = AppConstants.FeedbackUserInitiatedLabel;
		}

		// The row is saved before being queued, so the job has a key when RunJob and later saves
		// see it.
		await SaveJob(job, ct);
		RaiseJobStateChanged(job, JobState.New);
		RecordFeedbackQueueActivity("FeedbackQueueService.Enqueue.Created", job, JobState.New);
		Logger.LogInformation("Job[#{Id}]: {Type} --> Created", job.Id, job.Type);

		Enqueue(job);

		return job;
	}

	protected override bool IsConnectionReady()
	{
		return NetworkStatusMonitor.IsNetworkConnectionReady();
	}

	protected override void OnNetworkStatusChanged(object? sender, NetworkStatusEventArgs e)
	{
		// With no pending jobs neither branch runs. Going offline starts the refresh loop only
		// while the queue is not in the background.
		if (e.IsNetworkConnectionReady() && PendingJobsCount > 0)
		{
			RunQueue();
		}
		else if (!e.IsNetworkConnectionReady() && PendingJobsCount > 0 && !IsNetworkQueueInBackground)
		{
			EnsureConnectivityRefreshLoop();
		}
	}

	protected override Task<FeedbackJob[]> LoadQueue(CancellationToken ct)
	{
		// Committed rows are left out. Rows come back untracked, oldest Updated first, so a job
		// that failed recently sorts after older pending ones.
		return dataActionExecutor.Run((dc, ct2) => dc.Set<FeedbackJob>().Where(it => it.Status == FeedbackStatus.Queued || it.Status == FeedbackStatus.Error)
			.OrderBy(it => it.Updated).AsNoTracking().ToArrayAsync(ct2), ct);
	}

	private Task SaveJob(FeedbackJob job, CancellationToken ct = default)
	{
		return dataActionExecutor.Run(async (dc, ct) =>
		{
			// A job without a key is new and is added. A job with a key, such as one loaded with
			// AsNoTracking, is attached by Update and saved as modified, keeping the ticket that the
			// action stored in its own context, so a retry finds that issue.
			if (!dc.Entry(job).IsKeySet)
			{
				await dc.AddIfDetachedAsync(job, ct);
			}
			else
			{
				// Without this read, Update would write a null Ticket over the one the action
				// stored.
				job.Ticket ??= await dc.Set<FeedbackJob>().Where(it => it.Id == job.Id).Select(it => it.Ticket).FirstOrDefaultAsync(ct);
				dc.Update(job);
			}

			await dc.SaveChangesAsync(ct);
		}, ct);
	}

	private Task SaveJobAttempt(FeedbackJob job, FeedbackStatus status, CancellationToken ct = default)
	{
		// Bumping Updated moves the job behind older rows in the next LoadQueue order.
		job.Updated = DateTime.Now;
		job.Status = status;
		return SaveJob(job, ct);
	}

	[RequiresUnreferencedCode("Feedback action types are dynamically loaded from stored type names")]
	private Task<IFeedbackAction> LoadAction(FeedbackJob job)
	{
		// An unknown type name, or a type that is not an IFeedbackAction, throws here; CommitJob
		// catches that and routes it to OnJobFailed.
		Type type = Type.GetType(job.Type, throwOnError: true)!;
		IFeedbackAction action = (IFeedbackAction)serviceFactory.GetRequiredService(type);
		action.FeedbackJobId = job.Id;

		return Task.FromResult(action);
	}

	[RequiresUnreferencedCode("Implementations may dynamically load types")]
	protected override Task RunJob(FeedbackJob job)
	{
		// Jobs that cannot execute return at once, with no state event and no change to the row.
		if (!job.CanExecute)
		{
			return Task.CompletedTask;
		}

		RaiseJobStateChanged(job, JobState.Running);
		RecordFeedbackQueueActivity("FeedbackQueueService.RunJob.Running", job, JobState.Running);
		switch (job.Status)
		{
			case FeedbackStatus.Queued:
			case FeedbackStatus.Error:
				return CommitJob(job);
		}

		// Reached after Running was already raised, for any status other than Queued or Error.
		throw new ArgumentOutOfRangeException(job.Status.ToString());
	}

	[RequiresUnreferencedCode("Feedback action types are dynamically loaded from stored type names")]
	private async Task<bool> CommitJob(FeedbackJob job)
	{
		// IsStopping is checked before and after loading the action so that no commit starts
		// during shutdown; returning false here leaves the row's status unchanged.
		if (IsStopping)
		{
			return false;
		}

		try
		{
			Logger.LogInformation("Job[#{Id}]: {Type} --> Committing ...", job.Id, job.Type);
			// This is a substring test on the '|'-joined label string, computed before the commit
			// runs.
			bool userInitiatedFeedback = job.Labels?.Contains(AppConstants.FeedbackUserInitiatedLabel) == true;
			IFeedbackAction action = await LoadAction(job);
			if (IsStopping)
			{
				return false;
			}

			// Cancellation through StopToken surfaces as an exception and is handled by
			// OnJobFailed like any other failure.
			await feedbackActionExecutor.Run(action.Commit, NetworkActionType.NonInteractive, StopToken);

			await OnJobFinished(job);

			if (!string.IsNullOrWhiteSpace(action.RemoteIssueKey) && userInitiatedFeedback)
			{
				CreatedIssueKey?.Invoke(this, action.RemoteIssueKey);
			}

			return true;
		}
		catch (Exception e)
		{
			await OnJobFailed(job, e);
		}

		return false;
	}

	private async Task OnJobFinished(FeedbackJob job)
	{
		await SaveJobAttempt(job, FeedbackStatus.Committed);
		RaiseJobStateChanged(job, JobState.Completed);
		RecordFeedbackQueueActivity("FeedbackQueueService.OnJobFinished.Completed", job, JobState.Completed);
		Logger.LogInformation("Job[#{Id}]: {Type} --> Completed", job.Id, job.Type);
	}

	private async Task OnJobFailed(FeedbackJob job, Exception e)
	{
		// Being offline at failure time counts as a postponement, not an error: no status is saved
		// and no Failed event is raised.
		ExceptionHandler.OnIgnoredException(e);
		if (!NetworkStatusMonitor.IsNetworkConnectionReady())
		{
			await OnJobPostponed(job);
			return;
		}

		// The event and log carry the root cause, not the wrapping exception.
		e = e.GetExceptionCause();
		await SaveJobAttempt(job, FeedbackStatus.Error);
		RaiseJobStateChanged(job, JobState.Failed, e);
		RecordFeedbackQueueActivity("FeedbackQueueService.OnJobFailed.Failed", job, JobState.Failed);
		Logger.LogWarning("Job[#{Id}]: {Type} --> Failed: {Message}", job.Id, job.Type, e.Message);
	}

	private Task OnJobPostponed(FeedbackJob job)
	{
		// Only the in-memory queue changes; the row keeps its previous status, so it is still
		// picked up by LoadQueue after a restart.
		Enqueue(job);
		Logger.LogInformation("Job[#{Id}]: {Type} --> Postponed", job.Id, job.Type);

		return Task.CompletedTask;
	}

	/// <summary>
	/// The recorded status is whatever the job holds at call time, for example Committed once
	/// OnJobFinished has saved it. A null job records nothing.
	/// </summary>
	private static void RecordFeedbackQueueActivity(string name, FeedbackJob? job, JobState state)
	{
		if (job == null)
		{
			return;
		}

		AppRunDiagnosticsRecorder.RecordActivity(
			"FeedbackQueueJob",
			name,
			new Dictionary<string, string>
			{
				["JobId"] = job.Id.ToString(),
				["JobType"] = job.Type,
				["JobStatus"] = job.Status.ToString(),
				["JobState"] = state.ToString()
			},
			AppRunActivityPersistence.Immediate);
	}
}
