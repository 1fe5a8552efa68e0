/*
 * Describes one off-sheet connection between the current device and a device on another drawing,
 * with a direction. The text properties build display lines from the device names and resource
 * captions. The direction decides which device name comes first and which comes after the
 * indicator.
 */
using System.Collections.Generic;


namespace LordaLin.Imms.Models;


public sealed class OffSheetDrawingReferenceRowModel
{
	const string ReferenceIndicator = "↳";

	public long DrawingId { get; init; }

	public long DrawingSetId { get; init; }

	public long? DrawingSyncId { get; init; }

	public string? DrawingName { get; init; }

	public IList<long> DrawingInSetSyncIds { get; set; } = [];

	public long ConnectionId { get; init; }

	public long CurrentDeviceId { get; init; }

	public string? CurrentDeviceName { get; init; }

	public long ReferencedDeviceId { get; init; }

	public long? ReferencedDeviceSyncId { get; init; }

	public string? ReferencedDeviceName { get; init; }

	public long? FeederDeviceId { get; init; }

	public string FeederDisplayText { get; init; } = string.Empty;

	public OffSheetReferenceDirection Direction { get; init; }

	public string ReferenceDeviceText => AppResources.RefColon + " " + (ReferencedDeviceName ?? string.Empty);

	public string PrimaryLineText => FeederDisplayText ?? string.Empty;

	public string DirectionDisplayText =>
		Direction == OffSheetReferenceDirection.Downstream
			? AppResources.OutputOffSheetReferences
			: AppResources.InputOffSheetReferences;

	/// <summary>
	/// For downstream, the current device name comes first. Otherwise the "Ref:" text naming the
	/// referenced device comes first.
	/// </summary>
	public string FirstEquipmentLineText =>
		Direction == OffSheetReferenceDirection.Downstream
			? CurrentDeviceName ?? string.Empty
			: ReferenceDeviceText;

	/// <summary>
	/// Downstream with current A and referenced B gives A on the first line and the indicator plus
	/// the referenced text for B on the second.
	/// </summary>
	public string SecondEquipmentLineText =>
		ReferenceIndicator + " " +
		(Direction == OffSheetReferenceDirection.Downstream
			? ReferenceDeviceText
			: CurrentDeviceName ?? string.Empty);
}
