using LordaLin.Imms.Data;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Provides an instrumented, set-based path for resolving open lock-out cases for a
/// batch of devices via the unified data-action boundary.
/// </summary>
public class GetLockOutCasesAction
	: DeviceAction, IDataAction<IReadOnlySet<long>>
{
	/// <summary>
	/// The device identifiers for which to resolve open lock-out cases.
	/// </summary>
	private readonly IReadOnlyCollection<long> deviceIds;

	/// <summary>
	/// Initializes a new instance of the <see cref="GetLockOutCasesAction"/> class
	/// with device identifiers.
	/// </summary>
	/// <param name="deviceIds">
	/// The device identifiers for which to resolve open lock-out cases.
	/// </param>
	public GetLockOutCasesAction(List<long> deviceIds)
	{
		// Only null is rejected; an empty list is accepted and passed through as is.
		this.deviceIds = deviceIds
			?? throw new ArgumentNullException(nameof(deviceIds));
	}

	/// <summary>
	/// Yields the set of device ids, out of those given, that have open lock-out cases; duplicate
	/// ids collapse in the returned set.
	/// </summary>
	public async Task<IReadOnlySet<long>> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		ct.ThrowIfCancellationRequested();

		// Only null checks and cancellation happen here; the query, and any logging, belong to the
		// shared DeviceAction helper.
		return await DeviceAction.ResolveOpenLockOutCasesAsync(dc, deviceIds, ct);
	}

}
