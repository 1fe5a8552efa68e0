using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Provides an instrumented, set-based path for resolving the most-recently completed
/// <see cref="PMTask"/> for a device, optionally scoped to a specific form, via the
/// unified data-action boundary.
/// </summary>
public class GetLastCompletedTaskAction
	: IDataAction<LastCompletedTaskModel>
{
	/// <summary>
	/// The canonical type name used for logging and diagnostics.
	/// </summary>
	private const string TypeName = nameof(GetLastCompletedTaskAction);
	/// <summary>
	/// The logger instance for this action class.
	/// </summary>
	private readonly ILogger logger
		= Logging.GetLogger<GetLastCompletedTaskAction>();

	/// <summary>
	/// Gets the current task identifier. While the model currently mirrors the upstream
	/// view (which does not filter on this), the value is retained so the action can be
	/// extended without a breaking signature change.
	/// </summary>
	public long CurrentTaskId { get; set; }
	/// <summary>
	/// Gets the device identifier for which to resolve the last completed task.
	/// </summary>
	public long DeviceId { get; set; }
	/// <summary>
	/// Gets the form identifier used to scope the lookup when <see cref="SameForm"/> is
	/// <c>true</c>.
	/// </summary>
	public long FormId { get; set; }
	/// <summary>
	/// Gets a value indicating whether the lookup should be scoped to <see cref="FormId"/>.
	/// </summary>
	public bool SameForm { get; set; }

	/// <summary>
	/// Returns null when the device has no completed task matching the filter; CurrentTaskId plays
	/// no part in the query.
	/// </summary>
	public async Task<LastCompletedTaskModel> Execute(DataContext dc, CancellationToken ct = default)
	{
		if (dc is null)
		{
			throw new ArgumentNullException(nameof(dc));
		}

		// Checked before logging so a cancelled call leaves no "Executing" entry without a
		// matching completion entry.
		ct.ThrowIfCancellationRequested();

		var totalStartTimestamp = Stopwatch.GetTimestamp();
		logger.LogInformation("Executing {TypeName} ...", TypeName);

		// With SameForm false the FormId test drops out, so FormId is ignored; with it true only
		// tasks on that form count.
		var result = await dc.Set<PMTask>()
			.Where(it =>
				it.DeviceId == DeviceId &&
				it.Completed.HasValue &&
				(!SameForm || it.FormId == FormId)
			)
			.OrderByDescending(it => it.Completed!.Value)
			.Select(it => new LastCompletedTaskModel
			{
				Id = it.Id,
				FormName = it.Form.Name,
				Completed = it.Completed!.Value
			})
			.FirstOrDefaultAsync(ct);

		logger.LogInformation(
			"{TypeName} completed. Elapsed: {Elapsed}",
			TypeName,
			totalStartTimestamp.GetElapsedTime());

		return result;
	}
}
