/*
 * Calls a resolver until it returns a non-null target, waiting through a list of back-off delays
 * between attempts; the alert variant uses a fixed 150, 200 and 300 ms schedule.
 */
namespace LordaLin.Imms.Views;

public static class DeferredPresentationResolver
{
	public static readonly IReadOnlyList<TimeSpan> AlertPresentationBackoffDelays =
	[
		TimeSpan.FromMilliseconds(150),
		TimeSpan.FromMilliseconds(200),
		TimeSpan.FromMilliseconds(300),
	];

	public static Task<TTarget> ResolveAlertPresenterAsync<TTarget>(
		Func<TTarget> resolve,
		Func<TimeSpan, CancellationToken, Task> delayAsync,
		CancellationToken ct)
		where TTarget : class
	{
		return ResolveAsync(
			resolve,
			AlertPresentationBackoffDelays,
			delayAsync,
			ct);
	}

	public static async Task<TTarget> ResolveAsync<TTarget>(
		Func<TTarget> resolve,
		IReadOnlyList<TimeSpan> backoffDelays,
		Func<TimeSpan, CancellationToken, Task> delayAsync,
		CancellationToken ct)
		where TTarget : class
	{
		if (resolve is null) throw new ArgumentNullException(nameof(resolve));
		if (backoffDelays is null) throw new ArgumentNullException(nameof(backoffDelays));
		if (delayAsync is null) throw new ArgumentNullException(nameof(delayAsync));

		ct.ThrowIfCancellationRequested();

		var target = resolve();
		if (target is not null)
			return target;

		// There is one attempt before the loop and one after each delay, so the alert schedule
		// makes four attempts with at most 650 ms of waiting (150+200+300) before returning null.
		foreach (var delay in backoffDelays)
		{
			await delayAsync(delay, ct);
			// This is checked after each delay so a cancelled token stops the retries even when
			// the supplied delay function returns normally.
			ct.ThrowIfCancellationRequested();

			target = resolve();
			if (target is not null)
				return target;
		}

		return null;
	}
}
