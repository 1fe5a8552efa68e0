#nullable disable

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Contains methods or fields that control enabling severely-constrained code changes to be toggled on and off.
/// Each code change being toggled must be documented with a detailed end date in a <see cref="BranchBehaviorToggleAttribute"/>.
/// </summary>
public static partial class BranchBehaviors
{
	/// <summary>
	/// Gets a <see cref="bool"/> indicating whether or not explicit development HTTP server URIs are allowed,
	/// which requires both <see cref="IsDebugOrInternalTestingBuild"/> and <see cref="IsDevelopmentHttpServerSupportEnabled"/>.
	/// </summary>
	[BranchBehaviorToggle(nameof(AllowExplicitDevelopmentHttpServerUris), "2026-09-21 17:00:00-5:00")]
	public static bool AllowExplicitDevelopmentHttpServerUris => IsDebugOrInternalTestingBuild && IsDevelopmentHttpServerSupportEnabled;
}
