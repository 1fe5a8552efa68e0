/*
 * Central catalogue of string ids for windows and their embedded content, plus an attached Id
 * property for tagging elements in XAML and a lookup that finds a tagged descendant. Window ids
 * are plain names. Most content ids are built as "<window id>.<content name>" from the window
 * constants, while a few use a literal owner prefix. FindViewContainer reads the attached Id
 * through GetId, so an element can only be found by id once XAML or code has set it with SetId.
 */
using System;
using System.Linq;
using System.Windows;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

internal static class ViewDef
{
	/// <summary>
	/// These are window ids; window classes name theirs through the WindowPresentation attribute,
	/// as TaskUpdateWindow and TransitionDetailsWindow do with TaskUpdateWindowId and
	/// TransitionDetailsWindowId.
	/// </summary>
	public const string LoginWindowId = "LoginWindow";
	public const string ContractPickerWindowId = "ContractPickerWindow";
	public const string ContractSynchronizationListWindowId = "ContractSynchronizationListWindow";
	public const string NewContractListWindowId = "NewContractListWindow";

	public const string NativeFormWindowId = "NativeFormWindow";
	public const string PdfFormWindowId = "PdfFormWindow";

	public const string PdfDisplayWindowId = "PdfDisplayWindow";
	public const string PhotoEditWindowId = "PhotoEditWindow";
	public const string RulesOfBehaviorWindowId = "RulesOfBehaviorWindow";

	public const string SignatureWindowId = "SignatureWindow";
	public const string PhotoWindowId = "PhotoWindow";

	public const string CalendarFiltersWindowId = "CalendarFiltersWindow";

	public const string CaseFormTaskDetailsWindowId = "CaseFormTaskDetailsWindow";
	public const string CaseOptionalTasksWindowId = "CaseOptionalTasksWindow";
	public const string CaseUpdateWindowId = "CaseUpdateWindow";

	public const string TransitionDetailsWindowId = "TransitionDetailsWindow";
	
	public const string FeedbackWindowId = "FeedbackWindow";
	public const string FormResultWindowId = "FormResultWindow";
	
	public const string FileRenameWindowId = "FileRenameWindow";

	public const string DeviceAssetTransitionWindowId = "DeviceAssetTransitionWindow";
	public const string DeviceCustomFieldsWindowId = "DeviceCustomFieldsWindow";
	public const string DeviceCommentCreateWindowId = "DeviceCommentCreateWindow";
	public const string DeviceTaskActionsWindowId = "DeviceTaskActionsWindow";
	public const string AccModelWindowId = "AccModelWindow";
	public const string DeviceOptionalTasksWindowId = "DeviceOptionalTasksWindow";
	public const string DeviceTaskPreconditionsWindowId = "DeviceTaskPreconditionsWindow";

	public const string FormCasesWindowId = "FormCasesWindow";
	public const string FormCaseActionsWindowId = "FormCaseActionsWindow";
	public const string FollowupCaseWindowId = "FollowupCaseWindow";

	public const string DatabaseRecoveryWindowId = "DatabaseRecoveryWindow";

	public const string WorkTicketFormTaskDetailsWindowId = "WorkTicketFormTaskDetailsWindow";
	public const string WorkTicketOptionalTasksWindowId = "WorkTicketOptionalTasksWindow";
	public const string WorkTicketUpdateWindowId = "WorkTicketUpdateWindow";
	public const string TaskUpdateWindowId = "TaskUpdateWindow";

	public const string AssetEditWindowId = "AssetEditWindow";
	public const string AssetUpdateWindowId = "AssetUpdateWindow";
	public const string LocationUpdateWindowId = "LocationUpdateWindow";
	public const string ActivityUpdateWindowId = "ActivityUpdateWindow";
	/// <summary>
	/// This composite id is built by interpolating a constant and evaluates to
	/// "ActivityUpdateWindow.ActivityUpdateView"; renaming ActivityUpdateWindowId changes both ids
	/// together.
	/// </summary>
	public const string ActivityUpdateFormContentId = $"{ActivityUpdateWindowId}.ActivityUpdateView";
    public const string ResourceUsageUpdateWindowId = "ResourceUsageUpdateWindow";
	public const string AssetConfirmationDetailsWindowId = "AssetConfirmationDetailsWindow";

	public const string ExportWindowId = "ExportWindow";
	public const string DeviceRemoveAssetWindowId = "DeviceRemoveAssetWindow";
	public const string DeviceSelectAssetWindowId = "DeviceSelectAssetWindow";

	public const string SplnxWorkPackageListWindowId = "SplnxWorkPackageListWindow";
	public const string SaveToFavoritesWindowId = "SaveToFavoritesWindow";

	public const string MainWindowId = "MainWindow";
	/// <summary>
	/// MainViewId is "MainWindow.MainView" and MainOverlayViewId is "MainWindow.MainOverlayView".
	/// </summary>
	public const string MainViewId = $"{MainWindowId}.MainView";
	public const string MainOverlayViewId = $"{MainWindowId}.MainOverlayView";

	/// <summary>
	/// These content ids carry a literal NavigationView prefix rather than a window constant; the $
	/// strings below hold no placeholders and equal their plain text.
	/// </summary>
	public const string NavToolbarViewId = "NavigationView.NavToolbarView";
	public const string NavCenterViewId = "NavigationView.NavCenterView";
	public const string NavRightViewId = "NavigationView.NavRightView";
	public const string DeviceContainerSelectorContentId = $"NavigationView.DeviceContainerSelectorContent";
	public const string WorkActivitySelectorContentId = $"NavigationView.WorkActivitySelectorContent";
	public const string CaseFilterContentId = $"NavigationView.CaseFilterContent";

	/// <summary>
	/// This uses a literal prefix again, so the id is exactly
	/// "DrawingViewerView.QuickFilterContent".
	/// </summary>
	public const string QuickFilterContentId = "DrawingViewerView.QuickFilterContent";

	public const string BulkActionWindowId = "BulkActionWindow";
	public const string BulkActionFormSelectionWindowId = "BulkActionFormSelectionWindow";

	/// <summary>
	/// These refer to window ids declared further down; C# resolves constants regardless of
	/// declaration order, so this one yields
	/// "WorkTicketStateUpdateDetailsWindow.WorkTicketStateUpdateDetailsContent".
	/// </summary>
	public const string WorkTicketStateUpdateDetailsContentId = $"{WorkTicketStateUpdateDetailsWindowId}.WorkTicketStateUpdateDetailsContent";
	public const string WorkTicketPendingFormTasksContentId = $"{WorkTicketPendingFormTasksWindowId}.WorkTicketPendingFormTasksContent";
	public const string CaseFormTaskDetailsContentId = $"{CaseFormTaskDetailsWindowId}.CaseFormTaskDetailsContent";
	public const string CaseStateUpdateDetailsContentId = $"{CaseStateUpdateDetailsWindowId}.CaseStateUpdateDetailsContent";
	public const string CasePendingFormTasksContentId = $"{CasePendingFormTasksWindowId}.CasePendingFormTasksContent";
	/// <summary>
	/// The suffix here is CaseUpdateContent, giving "CaseUpdateWindow.CaseUpdateContent"; content
	/// names do not always follow the window name, as AssetEditFormContentId ends in AssetEditView.
	/// </summary>
	public const string CaseUpdateFormContentId = $"{CaseUpdateWindowId}.CaseUpdateContent";
	public const string CaseStateUpdateDetailsWindowId = "CaseStateUpdateDetailsWindow";
	public const string CasePendingFormTasksWindowId = "CasePendingFormTasksWindow";

	public const string DeviceAssetTransitionFormContentId = $"{DeviceAssetTransitionWindowId}.DeviceAssetTransitionContent";

	public const string WorkTicketFormTaskDetailsContentId = $"{WorkTicketFormTaskDetailsWindowId}.WorkTicketFormTaskDetailsContent";
	public const string WorkTicketUpdateFormContentId = $"{WorkTicketUpdateWindowId}.WorkTicketUpdateContent";
	public const string WorkTicketStateUpdateDetailsWindowId = "WorkTicketStateUpdateDetailsWindow";
	public const string WorkTicketPendingFormTasksWindowId = "WorkTicketPendingFormTasksWindow";

	public const string ProjectHierarchyContentId = $"ProjectHierarchyView.ProjectHierarchyContent";

	public const string DeviceStateUpdateDetailsWindowId = "DeviceStateUpdateDetailsWindow";
	public const string ExportContentId = $"{ExportWindowId}.ExportContent";
	public const string DeviceStateUpdateDetailsContentId = $"{DeviceStateUpdateDetailsWindowId}.DeviceStateUpdateDetailsContent";

	public const string AssetEditFormContentId = $"{AssetEditWindowId}.AssetEditView";
	public const string AssetUpdateFormContentId = $"{AssetUpdateWindowId}.AssetUpdateView";

	public const string SyncErrorListWindowId = "SyncErrorListWindow";
	public const string SettingsWindowId = "SettingsWindow";
	public const string SynchronizationMenuWindowId = "SynchronizationMenuWindow";
	/// <summary>
	/// Unlike its neighbours, nameof yields the constant's own name, so the value is
	/// "LogonBannerWindowId" with the Id suffix kept.
	/// </summary>
	public const string LogonBannerWindowId = nameof( LogonBannerWindowId );
	public const string ScreensWindowId = "ScreensWindow";
	/// <summary>
	/// Evaluates to "ScreensWindow.ScreenListContent".
	/// </summary>
	public const string ScreenListContentId = $"{ScreensWindowId}.ScreenListContent";

	public const string QuickFilterListContentId = $"DrawingQuickFilterWindow.QuickFilterListContent";

	public const string LocationUpdateFormContentId = $"{LocationUpdateWindowId}.LocationUpdateContent";

	public const string TaskUpdateFormContentId = $"{TaskUpdateWindowId}.TaskUpdateContent";

	/// <summary>
	/// The content part is ResourceUsageEditView, so the id is
	/// "ResourceUsageUpdateWindow.ResourceUsageEditView".
	/// </summary>
	public const string ResourceUsageUpdateFormContentId = $"{ResourceUsageUpdateWindowId}.ResourceUsageEditView";

	public const string DeviceRemoveAssetFormContentId = $"{DeviceRemoveAssetWindowId}.DeviceRemoveAssetView";
	public const string DeviceSelectAssetFormContentId = $"{DeviceSelectAssetWindowId}.DeviceSelectAssetView";

	public const string AssetConfirmationDetailsContentId = $"{AssetConfirmationDetailsWindowId}.AssetConfirmationDetailsContent";

	public const string BulkActionContentId = $"{BulkActionWindowId}.BulkActionContent";
	/// <summary>
	/// This uses a literal prefix BulkActionEntityWindow; no window constant with that name is
	/// declared in this class.
	/// </summary>
	public const string BulkActionEntityContentId = $"BulkActionEntityWindow.BulkActionEntityContent";

	/// <summary>
	/// Attached property ViewDef.Id; XAML sets it through GetId/SetId, and it defaults to an empty
	/// string.
	/// </summary>
	public static readonly DependencyProperty IdProperty = DependencyProperty.RegisterAttached( "Id", typeof( string ), typeof( ViewDef ),
		new PropertyMetadata( string.Empty ) );

	/// <summary>
	/// Returns null when d is null or when the stored value is not a string; an element that was
	/// never tagged returns the registered default, an empty string.
	/// </summary>
	public static string? GetId( DependencyObject? d )
	{
		return d?.GetValue( IdProperty ) as string;
	}

	/// <summary>
	/// Throws ArgumentNullException for a null d; a null value is stored as a local value of null
	/// rather than restoring the default.
	/// </summary>
	public static void SetId( DependencyObject d, string? value )
	{
		if( d == null ) throw new ArgumentNullException( nameof( d ) );
		d.SetValue( IdProperty, value );
	}

	/// <summary>
	/// This extension method searches all descendants of parent of type T. It returns the first one
	/// whose attached Id equals viewId, or the first T of any Id when viewId is null or empty. It
	/// returns null when nothing matches.
	/// </summary>
	public static T? FindViewContainer<T>( this DependencyObject parent, string? viewId = null ) where T : DependencyObject
	{
		// Null and empty viewId are handled alike. With viewId "MainWindow.MainView", only a T
		// tagged with exactly that string is returned, and untagged Ts, whose Id is empty, are
		// passed over.
		if( viewId is not null && viewId != string.Empty )
		{
			// The comparison is ordinal string equality, so ids must match exactly including case;
			// the result is the first match in the order ChildrenOfType yields.
			return parent.ChildrenOfType<T>( /* descendIntoChildren */ true )
				.FirstOrDefault( it => GetId( it ) == viewId );
		}
		else
		{
			// Without an id, the first T found wins, tagged or not.
			return parent.ChildrenOfType<T>( /* descendIntoChildren */ true ).FirstOrDefault();
		}
	}
}
