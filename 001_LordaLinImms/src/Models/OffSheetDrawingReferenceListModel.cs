/*
 * Groups off-sheet drawing references into input and output lists of drawings, each holding its
 * reference rows, with a scope defaulting to all devices. Empty is a shared instance with no
 * groups. HasReferences tests both lists. Rows flattens them into one list.
 */
using System.Collections.Generic;
using System.Linq;


namespace LordaLin.Imms.Models;


public sealed class OffSheetDrawingReferenceListModel(
	IReadOnlyList<OffSheetDrawingReferenceDrawingGroupModel> inputDrawingGroups,
	IReadOnlyList<OffSheetDrawingReferenceDrawingGroupModel> outputDrawingGroups,
	OffSheetReferenceScope scope = OffSheetReferenceScope.AllDevices
	)
{
	public static OffSheetDrawingReferenceListModel Empty { get; } =
		new(System.Array.Empty<OffSheetDrawingReferenceDrawingGroupModel>(), System.Array.Empty<OffSheetDrawingReferenceDrawingGroupModel>());

	/// <summary>
	/// A null list becomes an empty one, so Count and SelectMany never see null.
	/// </summary>
	public IReadOnlyList<OffSheetDrawingReferenceDrawingGroupModel> InputDrawingGroups { get; } = inputDrawingGroups ?? [];

	public IReadOnlyList<OffSheetDrawingReferenceDrawingGroupModel> OutputDrawingGroups { get; } = outputDrawingGroups ?? [];

	public OffSheetReferenceScope Scope { get; } = scope;

	public bool HasReferences => InputDrawingGroups.Count > 0 || OutputDrawingGroups.Count > 0;

	/// <summary>
	/// Builds a new list on each read, with input rows first. Two input rows and one output row
	/// give three rows, the input ones first.
	/// </summary>
	public IReadOnlyList<OffSheetDrawingReferenceRowModel> Rows =>
		InputDrawingGroups
			.SelectMany(group => group.Rows)
			.Concat(OutputDrawingGroups.SelectMany(group => group.Rows))
			.ToList();
}


public sealed class OffSheetDrawingReferenceDrawingGroupModel
{
	public long DrawingId { get; init; }

	public long DrawingSetId { get; init; }

	public long? DrawingSyncId { get; init; }

	public string? DrawingName { get; init; }

	public IList<long> DrawingInSetSyncIds { get; set; } = [];

	public IReadOnlyList<OffSheetDrawingReferenceRowModel> Rows { get; init; } = System.Array.Empty<OffSheetDrawingReferenceRowModel>();
}
