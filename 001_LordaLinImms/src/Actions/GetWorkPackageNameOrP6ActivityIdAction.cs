using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Provides the P6 WBS Activity ID of a <b>Work</b> <see cref="Package"/>, or its <see cref="SR"/> number if no
/// P6 WBS Activity ID is set.
/// </summary>
/// <param name="workPackageId">The Identifier of the <see cref="Package"/> of type <see cref="PackageType.Work"/> to retrieve the
/// applicable P6 WBS Activity ID.</param>
public sealed class GetWorkPackageNameOrP6ActivityIdAction(long workPackageId)
    : WorkPackageP6CustomFieldsBaseAction, IDataAction<string>
{
	private readonly long _workPackageId = workPackageId;
	private readonly ILogger logger = Logging.GetLogger<GetWorkPackageNameOrP6ActivityIdAction>();

	/// <summary>
	/// Looks up the P6 WBS Activity ID/<see cref="SR"/> number for a specified Work <see cref="Package"/>.
	/// </summary>
	/// <param name="dc">The valid instance of the <see cref="DataContext"/>.</param>
	/// <param name="ct">The <see cref="CancellationToken"/> set to cancel this task.</param>
	/// <returns>A <see cref="string"/> set to the P6 WBS Activity ID or <see cref="SR"/> number for the specified Work <see cref="Package"/>.</returns>
	public async Task<string> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		// Raw timestamp taken before any query so the completion log can report the elapsed time.
		var start = Stopwatch.GetTimestamp();

		LogActionStart(logger);

		// Get the P6 WBS Activity ID based on the Attribute
		var val = await DoGetAttributeStringValueAsync(dc, _workPackageId, "P6 Activity ID", ct);

		// Whitespace-only attribute values count as unset, so a blank P6 Activity ID falls through
		// to the SR number.
		if (!string.IsNullOrWhiteSpace(val))
		{
			// Completion is logged on both return paths.
			LogActionCompletion(logger, start);

			return val;
		}

		// The SR row is matched on the same id as the work package; when no such row exists
		// FirstOrDefaultAsync yields null, so the result can be null despite the string return
		// type.
		var name = await dc.Set<SR>().Where(sr => sr.Id == _workPackageId)
			.Select(sr => sr.Number).FirstOrDefaultAsync(cancellationToken: ct);

		LogActionCompletion(logger, start);

		return name;
	}
}
