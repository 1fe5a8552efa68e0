using System;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Services;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Download-specific queue wait helpers.
/// </summary>
public static class DownloadManagerExtensions
{
	/// <summary>
	/// Waits until terminal failures stop the queue or recovery is waiting for deterministic backoff.
	/// </summary>
	/// <param name="downloadManager">The download manager to wait on.</param>
	/// <param name="ct">Abort token for the wait.</param>
	/// <returns>Task completed when the download queue is idle or terminally blocked.</returns>
	public static Task WhenQueueIsEmptyOrBlockedWithoutRecoveryBackoff(
		this IDownloadManager downloadManager,
		CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(downloadManager);

		// Completes on an empty queue, or on a blocked queue that has no retry backoff pending, so
		// a wait never ends while a scheduled retry could still unblock it.
		return downloadManager.WhenQueue(queueService => queueService.PendingJobsCount == 0
		                                                 || (queueService.IsQueueBlocked
		                                                     && !IsWaitingForRecoveryBackoff(downloadManager)),
			ct);
	}

	/// <summary>
	/// Only the concrete DownloadManager exposes backoff state; any other implementation counts as
	/// having no backoff pending.
	/// </summary>
	private static bool IsWaitingForRecoveryBackoff(IDownloadManager downloadManager) =>
		downloadManager is DownloadManager { IsRecoveryBackoffPending: true };
}
