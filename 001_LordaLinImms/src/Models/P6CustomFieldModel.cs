/*
 * Carries the planned start and finish dates and the activity and WBS ids for one SrId.
 */
namespace LordaLin.Imms.Models;


public sealed class P6CustomFieldModel
{
	public long SrId { get; init; }

	public DateTime? P6PlannedStartDate { get; init; }

	public DateTime? P6PlannedFinishDate { get; init; }

	public string? P6ActivityId { get; init; }

	public string? P6WbsId { get; init; }
}
