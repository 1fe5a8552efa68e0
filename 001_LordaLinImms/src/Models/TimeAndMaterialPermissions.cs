/*
 * Holds boolean permission and state flags for time and material screens in a ReactiveObject. The
 * Reactive source generator turns each private field into a public property that raises change
 * notifications, so bound views update when a flag is set. Every flag starts false, and the static
 * Default instance carries that all-false state.
 */
using System.Diagnostics.CodeAnalysis;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

[SuppressMessage("ReactiveUI.Generators",
	"RXGEN003:[ReactiveUI.SourceGenerators.Reactive] field is missing partial keyword.",
	Justification = "Compiler requires this partial keyword be removed.")]
public sealed partial class TimeAndMaterialPermissions : ReactiveObject
{

	/* Reactivity */
	[Reactive]
	private bool canUpdateActivity;
	[Reactive]
	private bool canUpdateBillableActivity;
	[Reactive]
	private bool canCreateActivity;
	[Reactive]
	private bool canCreateBillableActivity;
	[Reactive]
	private bool tracksMaterialUsage;
	[Reactive]
	private bool tracksBillableLabor;
	[Reactive]
	private bool tracksMiscellaneousExpenses;
	[Reactive]
	private bool canUpdateMaterialUsage;
	[Reactive]
	private bool canUpdateMiscellaneousExpenses;

	// Collection record state for individual pickers
	[Reactive]
	private bool hasMaterialUsageRecords;
	[Reactive]
	private bool hasActivityRecords;
	[Reactive]
	private bool hasBillableActivityRecords;
	[Reactive]
	private bool hasMiscellaneousUsageRecords;

	// Collection state for target state
	[Reactive]
	private bool areActivitiesForTargetState;

	// Instance for default values
	public static readonly TimeAndMaterialPermissions Default = new();
}
