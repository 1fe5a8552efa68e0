#nullable disable

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Contains methods or fields that control enabling/disabling code changes to be toggled on and off.
/// Each code change being toggled must be documented with a detailed end date in a <see cref="BranchBehaviorToggleAttribute"/>.
/// </summary>
public static partial class BranchBehaviors
{
	/// <summary>
	/// Process for adding a new toggle:
	/// 1) Add a new property here.
	/// 2) Add an attribute to the appropriate property in BranchBehaviors.*.cs (or to this one directly) mapping to this new property.
	/// 3) Implement toggle code.
	///
	/// Process for removing a toggle:
	/// 1) Remove the property from this file.
	/// 2) Remove the attribute from wherever it's being used in BranchBehaviors.*.cs (as well as the BranchBehaviors.*.cs if this is the only attribute in it).
	/// 3) Delete all usages of the property that are currently preventing the code from building.
	/// </summary>
	/// <example>
	/// if (!IsMembershipDisplayingAgainstSustainmentRoles) <br />
	/// {
	/// 	users = _data.GetTechniciansWithChildRoleIds(_ => true); <br />
	/// }
	/// else <br />
	/// {
	/// 	users = _data.GetTechniciansWithChildRoleIds(userIds); <br />
	/// }.
	/// </example>
	public static readonly bool IsPsPdfKitEnabledForAndroid = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsPsPdfKitEnabledForWindows = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsPsPdfKitEnabledForIos = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsAllMatchingEntitiesSearchUiEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static bool IsDrawingCustomColoringFilterEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsDrawingLocationEditingEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsShowPerCategoryCaseScreensEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsUsingSqliteDataModelImport = true;

	/// <summary>
	/// The process for creating this toggle is:
	/// 1) Force <see cref="IJsonConverter.Convert{T}(Stream?, bool, JsonSerializerOptions?, ILogger?)"/> to always be explicitly <see langword="false"/>.
	/// 2) Force <see cref="IJsonConverter.Convert{T}(Stream?, bool, JsonSerializerOptions?, ILogger?)"/> to always be explicitly <c>false</c>.
	/// 3) Update the <see cref="BranchBehaviorToggleAttribute"/>'s end date signifying that the code has been replaced with the non-evaluated code path.
	/// </summary>
	[BranchBehaviorToggle(nameof(IsUsingStreamingJsonImport), "2026-09-21 17:00:00-5:00")]
	public static readonly bool IsUsingStreamingJsonImport = true;

	/// <summary>
	/// The process for creating this toggle is:
	/// 1) Force <see cref="DataAccess.BaseDataAccess.EnableBatchedInsertsForImport"/> to always be explicitly <see langword="false"/>.
	/// 2) Update the <see cref="BranchBehaviorToggleAttribute"/>'s end date signifying that the code has been replaced with the non-evaluated code path.
	/// </summary>
	[BranchBehaviorToggle(nameof(IsUsingBatchedInserts), "2026-09-21 17:00:00-5:00")]
	public static readonly bool IsUsingBatchedInserts = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool AreBulkUpdatesEnabled = true;

	/// <summary>
	/// The process for creating this toggle is:
	/// 1) Force <see cref="Application.OptionSetController.GetSerializationStreamAsync{T}"/> and
	/// <see cref="Application.OptionSetController.DeserializeFromFileAsync"/> to always be explicitly <see langword="false"/>.
	/// 2) Remove any code pertaining to proto formatting, or otherwise non-evaluated code branch (i.e. for the code path being toggled later).
	/// 3) Update the <see cref="BranchBehaviorToggleAttribute"/>'s end date to sometime in the future (TBD) signifying that the code will be removed then.
	/// </summary>
	[BranchBehaviorToggle(nameof(IsFastStaticDataSyncEnabled), "2026-09-21 17:00:00-5:00")]
	public static readonly bool IsFastStaticDataSyncEnabled = false;

	/// <summary>
	/// The process for creating this toggle is:
	/// 1) Force <see cref="IsDeviceTaskContractColumnEnabled"/> to always be explicitly <see langword="false"/>.
	/// 2) Update the <see cref="BranchBehaviorToggleAttribute"/>'s end date to sometime in the future (TBD) signifying that the code will be removed then.
	/// 3) Add <see cref="DataAccess.Migrations.Migration324DropDeviceContractRelatedColumnsFromTask"/>.
	/// 4) Completely remove <see cref="DataAccess.Migrations.Migration323AddDeviceContractColumnsFromTask"/>,
	/// see comments regarding its removal in its own class.
	/// 5) Any usages that are currently throwing exceptions because of this toggle will not be thrown and will just work as before.
	/// </summary>
	[BranchBehaviorToggle(nameof(IsDeviceTaskContractColumnEnabled), "2026-09-21 17:00:00-5:00")]
	public static readonly bool IsDeviceTaskContractColumnEnabled = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsGcForDrawingsEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsSessionMemoryCacheEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsGetDeviceContractMapFunctionalityEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	[BranchBehaviorToggle(nameof(IsSyncErrorsViewingEnabled), "2026-09-21 17:00:00-5:00")]
	public static readonly bool IsSyncErrorsViewingEnabled = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsUriRouterEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsLocalDataRemoverEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsHomeScreenFunctionalityActive = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsWhatsNewScreenEnabled = false;

	/// <summary>
	/// The process for creating this toggle is:
	/// 1) Force <see cref="AllowBackdatingForSustainmentUser"/> to always be explicitly <see langword="false"/>.
	/// 2) Update the <see cref="BranchBehaviorToggleAttribute"/>'s end date to sometime in the future (TBD) signifying that the code will be removed then.
	/// </summary>
	[BranchBehaviorToggle(nameof(IsBackdatingForSustainmentUserEnabled), "2026-09-21 17:00:00-5:00")]
	public static readonly bool IsBackdatingForSustainmentUserEnabled = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsActivityDescriptionRequired = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsDebugBuild = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsServerCompatibilityEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsServerCompatibilityDismissAble = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool AddOfflineAccessScope = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsAppCenterAnalyticsEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsSentryCrashReportingEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsCrashLoggingEnabled = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsTimeZoneOffsetDisplayEnabled = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool AreDeveloperSettingsEnabled = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsDebugUserProfileArchiverEnabled = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool AreWindowsBulkUpdatesEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsAggressiveSqliteSpaceRecoveryEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsSendSlowContractSynchronizationsActive = false;

	/// <summary>
	/// The process for creating this toggle is:
	/// 1) Force <see cref="AutoRefreshOnFocus"/> to always be explicitly <see langword="false"/>.
	/// 2) Remove all related code.
	/// 3) Update the <see cref="BranchBehaviorToggleAttribute"/>'s end date signifying that the code has been replaced with the non-evaluated code path.
	/// </summary>
	[BranchBehaviorToggle(nameof(IsPmTaskAutoRefreshEnabled), "2026-09-21 17:00:00-5:00")]
	public static readonly bool IsPmTaskAutoRefreshEnabled = true;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsDebugDiagnosticsViewEnabled = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsDebugOrInternalTestingBuild = false;

	/// <summary>
	/// The process for creating this toggle is:
	/// 1) Force <see cref="AllowExplicitDevelopmentHttpServerUris"/> to always be explicitly <see langword="false"/>.
	/// 2) Update the <see cref="BranchBehaviorToggleAttribute"/>'s end date signifying that the code has been replaced with the non-evaluated code path.
	/// </summary>
	[BranchBehaviorToggle(nameof(IsDevelopmentHttpServerSupportEnabled), "2026-09-21 17:00:00-5:00")]
	public static readonly bool IsDevelopmentHttpServerSupportEnabled = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// When true, a valid preload server address from the instance settings is replaced by <c>AppConstants.DevPreloadServerUri</c>.
	/// </summary>
	public static readonly bool IsUsingDevPreloadServer = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsAutomatedTestingBuild = false;

	/// <summary>
	/// See <see cref="IsPsPdfKitEnabledForAndroid"/> for usage / removal process.
	/// </summary>
	public static readonly bool IsAlwaysShowPerCategoryCaseScreensEnabled = false;
}
