using Microsoft.Maui.Devices;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Contains methods or fields that control enabling medium-risk code changes to be toggled on and off.
/// Each code change being toggled must be documented with a detailed end date in a <see cref="BranchBehaviorToggleAttribute"/>.
/// </summary>
public static partial class BranchBehaviors
{
	/// <summary>
	/// Gets a <see cref="bool"/> indicating whether or not the new iPad drawing selector interface logic is enabled.
	/// </summary>
	public static bool IsNewDrawingSelectorEnabled => App.Essentials.Get<IDeviceInfo>().Platform == DevicePlatform.iOS;

	/// <summary>
	/// The process for creating this toggle is:
	/// 1) Force <see cref="DataAccess.BaseDataAccess.EnableBatchedInsertsForImport"/> to always be explicitly <see langword="false"/>.
	/// 2) Replace all usages of <see cref="ImportChunkSize"/> with <c>10000</c> (essentially inlining/copying the pre-existing if-else logic).
	/// 3) Update the <see cref="BranchBehaviorToggleAttribute"/>'s end date signifying that the code has been replaced with the non-evaluated code path.
	/// </summary>
	[BranchBehaviorToggle(nameof(ImportChunkSize), "2026-09-21 17:00:00-5:00")]
	public static int? ImportChunkSize { get; set; }

	/// <summary>
	/// The default array chunk size for chunked proto conversions.
	/// </summary>
	public const int DefaultImportChunkSize = 10000;

	/// <summary>
	/// Gets a <see cref="bool"/> indicating whether or not usages of <see cref="System.Net.Http.HttpContent"/>
	/// should utilize synchronous stream access methods (where possible) instead of asynchronous stream access methods.
	/// </summary>
	public static bool IsSynchronousStreamContentEnabled => App.Essentials.Get<IDeviceInfo>().Platform == DevicePlatform.iOS;
}
