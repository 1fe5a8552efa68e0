/*
 * Shows the details of one device task and lets the user act on it. Each model the view model
 * loads, and each flip of its RefreshUiToggle, refills the detail rows, title, info banner and the
 * Actions and Reset button visibility on the main thread. The view model's related cases are
 * mirrored into a local collection that backs the case list, and picking a case there runs
 * ShowRelatedCaseCommand. Touch and hit-test helpers are registered while the view is active.
 */
using System.Reactive.Disposables;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Extensions;
using LordaLin.Imms.Wpf.View.Layouts;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for DeviceTaskDetailsListView.xaml.
/// </summary>
[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public sealed partial class DeviceTaskDetailsListView : UserControlView<DeviceTaskDetailsListViewModel>
{
    /// <summary>
    /// Treats two cases as the same when their Ids match; two null cases also match.
    /// </summary>
    private readonly RadListBoxSelectionHandler<TaskCaseListModel> selectionHandler;
    /// <summary>
    /// Local mirror of the view model's related cases, filled through BindOnMainThread and used as
    /// CaseList's ItemsSource.
    /// </summary>
    private readonly IObservableCollection<TaskCaseListModel> relatedCases = new ObservableCollectionExtended<TaskCaseListModel>();

    public DeviceTaskDetailsListView()
    {
        InitializeComponent();

        selectionHandler = new RadListBoxSelectionHandler<TaskCaseListModel>(CaseList, (x, y) => x?.Id == y?.Id, false);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // Colours the due date red at once for a past-due model, before the main-thread
        // subscription below refills the rows.
        if (ViewModel?.Model is { IsPastDue: true })
        {
            DueDate.EntryValueColor = System.Windows.Media.Brushes.Red;
        }

        if (ViewModel is { } viewModel)
        {
            viewModel.RelatedCases.BindOnMainThread(relatedCases, disposables);

            this.BindCommand(viewModel, vm => vm.ShowActionsCommand, v => v.ShowActionsButton).DisposeWith(disposables);
            this.BindCommand(viewModel, vm => vm.ViewFormCommand, v => v.ViewFormButton).DisposeWith(disposables);
            this.BindCommand(viewModel, vm => vm.ResetCommand, v => v.ResetButton).DisposeWith(disposables);
            this.BindCommand(viewModel, vm => vm.CreateRelatedCaseCommand, v => v.CreateRelatedCaseButton).DisposeWith(disposables);
            this.BindCommand(viewModel, vm => vm.ShowAccModelCommand, v => v.ShowAccModelButton).DisposeWith(disposables);

            // The device, case and work ticket rows open their entity.
            this.BindCommand(viewModel, vm => vm.ShowDeviceDetailsCommand, v => v.DeviceEntry).DisposeWith(disposables);
            this.BindCommand(viewModel, vm => vm.ShowCaseDetailsCommand, v => v.CaseEntry).DisposeWith(disposables);
            this.BindCommand(viewModel, vm => vm.ShowWorkTicketDetailsCommand, v => v.WorkTicketEntry).DisposeWith(disposables);

            // The rows are refilled for every model the view model loads, and when RefreshUiToggle flips (the wrench
            // presentation, which the Reset and Actions flags read, changes in place).
            viewModel.WhenAnyValue(vm => vm.Model, vm => vm.RefreshUiToggle, (model, _) => model)
                .Where(model => model != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(UpdateDetailsUi)
                .DisposeWith(disposables);
        }

        // Set after the binding and even when there is no view model.
        CaseList.ItemsSource = relatedCases;

        // Each call replaces the previous handler; ViewModel is read when the selection changes,
        // so with no view model a selection does nothing.
        selectionHandler.SelectionChanged = model => ViewModel?.ShowRelatedCaseCommand.InvokeCommand(model);
    }

    /// <summary>
    /// Gives each row its name and the model's value; units, progress and build id show as
    /// ShowUnits/ShowProgress/ShowBuildId say, and a fact the model leaves empty collapses its
    /// row; the Actions and Reset buttons show as IsActionsButtonVisible/IsResetButtonVisible say.
    /// </summary>
    private void UpdateDetailsUi(DeviceTaskDetailsModel model)
    {
        TitleHeader.HeaderText = model.Title;

        InfoBanner.Text = model.InfoBannerText;
        InfoBanner.Visibility = string.IsNullOrWhiteSpace(model.InfoBannerText) ? Visibility.Collapsed : Visibility.Visible;

        SetEntry(StatusEntry, AppResources.Status, model.StatusName);
        SetEntry(DueDate, AppResources.DueDate, model.DueDate);
        // The else branch restores the theme's LabelPrimary colour by resource reference, so a row
        // left red by an earlier past-due model returns to normal and follows theme changes.
        if (model.IsPastDue)
        {
            DueDate.EntryValueColor = System.Windows.Media.Brushes.Red;
        }
        else
        {
            DueDate.SetResourceReference(DetailsEntryLayout.EntryValueColorProperty, "LabelPrimary");
        }

        SetEntry(DeviceEntry, AppResources.Device, model.DeviceName);
        SetEntry(AssetTagEntry, AppResources.AssetTag, model.AssetTag);
        SetEntry(DescriptionEntry, AppResources.Description, model.Description);
        SetEntry(FormEntry, AppResources.Form, model.FormName);
        // ShowUnits true with UnitsEstimate 3 and UnitOfMeasure h gives 3 h; ShowUnits false
        // passes null, which collapses the row.
        SetEntry(UnitsEntry, AppResources.Units, model.ShowUnits ? $"{model.UnitsEstimate} {model.UnitOfMeasure}" : null);
        // Progress 40 shows as 40%; the percent sign is added here.
        SetEntry(ProgressEntry, AppResources.TaskProgress, model.ShowProgress ? $"{model.Progress}%" : null);
        SetEntry(BuildIdEntry, AppResources.BuildId, model.ShowBuildId ? model.BuildId.ToString() : null);
        SetEntry(CompletionDescriptionEntry, AppResources.CompletionDescription, model.CompletionDescription);
        SetEntry(CompletedEntry, AppResources.CompletedOn, model.Completed);
        SetEntry(CompletedByEntry, AppResources.CompletedBy, model.CompletedBy);
        SetEntry(UpdatedEntry, AppResources.UpdatedOn, model.Updated);
        SetEntry(UpdatedByEntry, AppResources.UpdatedBy, model.UpdatedBy);
        SetEntry(CaseEntry, AppResources.Case, model.CaseName);
        SetEntry(WorkTicketEntry, AppResources.WorkTicket, model.WorkTicketName);

        ShowActionsButton.Visibility = model.IsActionsButtonVisible ? Visibility.Visible : Visibility.Collapsed;
        ResetButton.Visibility = model.IsResetButtonVisible ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Writes an empty string instead of null, and hides the row when the value is null, empty or
    /// whitespace; a whitespace value is still written but stays hidden.
    /// </summary>
    private static void SetEntry(DetailsEntryLayout entry, string name, string? value)
    {
        entry.EntryName = name;
        entry.EntryValue = value ?? string.Empty;
        entry.Visibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Same rules as the overload above, for the separate show-more layout type.
    /// </summary>
    private static void SetEntry(DetailsShowMoreValueEntryLayout entry, string name, string? value)
    {
        entry.EntryName = name;
        entry.EntryValue = value ?? string.Empty;
        entry.Visibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Calls the base first, then enables content hit-testing on the scroll viewer and touch
    /// handling for this view's buttons.
    /// </summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        ScrollViewerHelper.EnableContentHitTestHandling(ContentScrollViewer);
        RadButtonTouchHelper.RegisterButtonTouchEvents(this);
    }

    /// <summary>
    /// Removes what OnActivated added, then calls the base.
    /// </summary>
    protected override void OnDeactivated()
    {
        ScrollViewerHelper.DisableContentHitTestHandling(ContentScrollViewer);
        RadButtonTouchHelper.UnregisterButtonTouchEvents(this);

        base.OnDeactivated();
    }
}
