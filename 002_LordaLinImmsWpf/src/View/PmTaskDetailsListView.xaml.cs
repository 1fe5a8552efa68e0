/*
 * Shows the details of a PM task and its related cases, binding buttons and entry rows to view
 * model commands when the view model changes. Each model the view model loads refills the title,
 * banner and detail rows through UpdateDetailsUi, which uses SetEntry to name, fill and collapse
 * each row. If a model is already present at wiring time, several more things are set up. The
 * related cases are copied into a local collection shown in the case list, a selection handler
 * forwards picked cases to the view model, and the previous and last PM buttons open the form of
 * the task they name. Activation turns on scroll hit-testing and button touch handling, and
 * deactivation turns them off.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using DynamicData;
using DynamicData.Binding;

using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;

using ReactiveMarbles.ObservableEvents;

using ReactiveUI;

using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public partial class PmTaskDetailsListView : UserControlView<PmTaskDetailsListViewModel>
{
    /// <summary>
    /// Local copy of the view model's related cases, filled on the main thread and used as the case
    /// list's items source.
    /// </summary>
    private readonly IObservableCollection<TaskCaseListModel> relatedCases = new ObservableCollectionExtended<TaskCaseListModel>();
    private readonly RadListBoxSelectionHandler<TaskCaseListModel> selectionHandler;
    
    public PmTaskDetailsListView()
    {
        InitializeComponent();
        // The handler gets an equality test on Id, so two case objects with equal Ids compare as
        // equal, and so do two nulls (null == null).
        selectionHandler = new RadListBoxSelectionHandler<TaskCaseListModel>(CaseList, (x, y) => x?.Id == y?.Id, false);
    }
    
    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel != null)
        {
            // These command bindings need only the view model, so they are set up even when no
            // model has been loaded yet.
            this.BindCommand(ViewModel, vm => vm.ShowRefreshInfoCommand, v => v.RefreshStatusButton)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.OpenFormCommand, v => v.OpenFormButton)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ViewFormCommand, v => v.ViewFormButton)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ResetCommand, v => v.ResetButton)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.CreateFollowUpCaseCommand, v => v.CreateFollowUpCaseButton)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ShowFollowUpCaseCommand, v => v.ShowFollowUpCaseButton)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.CreateRelatedCaseCommand, v => v.CreateRelatedCaseButton)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ShowAssetDetailsCommand, v => v.ShowAssetDetailsButton)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ShowLocationDetailsCommand, v => v.ShowLocationDetailsButton)
                .DisposeWith(disposables);
            // The other search results are offered only when the task was opened from a search
            // that found more than one.
            this.BindCommand(ViewModel, vm => vm.ShowMoreSearchResultsCommand, v => v.ShowMoreSearchResultsButton)
                .DisposeWith(disposables);
            // True shows the button and false collapses it.
            this.OneWayBind(ViewModel, vm => vm.HasShowMoreSearchResults, v => v.ShowMoreSearchResultsButton.Visibility,
                    hasMore => hasMore ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposables);

            // The device, case and work ticket rows open their entity.
            this.BindCommand(ViewModel, vm => vm.ShowDeviceDetailsCommand, v => v.DeviceEntry)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ShowCaseDetailsCommand, v => v.CaseEntry)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ShowWorkTicketDetailsCommand, v => v.WorkTicketEntry)
                .DisposeWith(disposables);

            // The refresh status button reads the view model's status text ("As of ..."), and
            // hides while there is none.
            ViewModel.WhenAnyValue(vm => vm.RefreshStatusText)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(text =>
                {
                    RefreshStatusButton.Content = text;
                    // Empty or whitespace-only text collapses the button, though its content is
                    // still set.
                    RefreshStatusButton.Visibility = string.IsNullOrWhiteSpace(text) ? Visibility.Collapsed : Visibility.Visible;
                })
                .DisposeWith(disposables);

            // The rows are refilled for every model the view model loads.
            ViewModel.WhenAnyValue(vm => vm.Model)
                .Where(model => model != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(UpdateDetailsUi)
                .DisposeWith(disposables);
        }
        
        // Without a model nothing below is wired; only the buttons bound above stay active.
        if (ViewModel?.Model == null)
        {
            return;
        }
        
        // This applies only to the model present at wiring time; UpdateDetailsUi sets the color
        // again for every model, either red or back to the theme color.
        if (ViewModel.Model.IsPastDue)
        {
            DueDate.EntryValueColor = Brushes.Red;
        }

        // Copies the view model's related cases into the local collection on the main thread
        // before the list shows them.
        ViewModel?.RelatedCases.BindOnMainThread(relatedCases, disposables);

        CaseList.ItemsSource = relatedCases;
        // Set after the items source, so picks in the case list are forwarded through
        // OnRelatedCaseSelected.
        selectionHandler.SelectionChanged = OnRelatedCaseSelected;
        
        //Subscriptions:
        if (ViewModel != null)
        {
            PreviousPmButton.Events().Click.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // Reads the view model's current Model at click time, not the one present at
                    // wiring. The button is visible only while that model has a PreviousPm.
                    ViewModel.ShowPreviousFormCommand.InvokeCommand(ViewModel.Model.PreviousPm.Id);
                }).DisposeWith(disposables);

            LastPmButton.Events().Click.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // Works like the previous PM button but passes LastPm's id, and both go
                    // through the same command.
                    ViewModel.ShowPreviousFormCommand.InvokeCommand(ViewModel.Model.LastPm.Id);
                }).DisposeWith(disposables);
        }
    }

    /// <summary>
    /// Gives each row its name and the model's value; a fact the model leaves empty (e.g. the
    /// reason of a task that is not unable-to-perform, or the updated info of a completed task)
    /// collapses its row.
    /// </summary>
    private void UpdateDetailsUi(PmTaskDetailsModel model)
    {
        TitleHeader.HeaderText = model.Title;

        InfoBanner.Text = model.InfoBannerText;
        // An empty or whitespace-only banner text collapses the banner.
        InfoBanner.Visibility = string.IsNullOrWhiteSpace(model.InfoBannerText) ? Visibility.Collapsed : Visibility.Visible;

        SetEntry(StatusEntry, AppResources.Status, model.StatusName);
        SetEntry(StatusReason, AppResources.Reason, model.StatusReason);
        SetEntry(DueDate, AppResources.DueDate, model.DueDate);
        if (model.IsPastDue)
        {
            DueDate.EntryValueColor = Brushes.Red;
        }
        else
        {
            // Restores the themed value color through a resource reference, so the red from an
            // earlier past-due model does not carry over to a task that is not past due.
            DueDate.SetResourceReference(Layouts.DetailsEntryLayout.EntryValueColorProperty, "LabelPrimary");
        }

        SetEntry(DeviceEntry, AppResources.Device, model.DeviceName);
        SetEntry(AssetTagEntry, AppResources.AssetTag, model.AssetTag);
        SetEntry(LocationEntry, AppResources.Location, model.Location);
        SetEntry(FormEntry, AppResources.Form, model.Form);
        SetEntry(FormResultEntry, AppResources.FormResult, model.FormResult);
        SetEntry(RuleEntry, AppResources.Rule, model.Rule);
        SetEntry(CommentEntry, AppResources.Comment, model.Comment);
        SetEntry(CompletedEntry, AppResources.CompletedOn, model.Completed);
        SetEntry(CompletedByEntry, AppResources.CompletedBy, model.CompletedBy);
        SetEntry(UpdatedEntry, AppResources.UpdatedOn, model.Updated);
        SetEntry(UpdatedByEntry, AppResources.UpdatedBy, model.UpdatedBy);
        SetEntry(CaseEntry, AppResources.Case, model.CaseName);
        SetEntry(WorkTicketEntry, AppResources.WorkTicket, model.WorkTicketName);
        // Capitalize is applied to this label only; the other names are used as the resources give
        // them.
        SetEntry(FollowUpCaseEntry, AppResources.FollowUpCase.Capitalize(), model.FollowUpCaseNumber);

        // The previous and last PM buttons name their completed task and show only when the
        // model has one (their clicks read its id).
        PreviousPmButton.Content = model.PreviousPm is { } previousPm ? $"{AppResources.PreviousPm}: {previousPm.FormName} ({previousPm.CompletedString})" : null;
        PreviousPmButton.Visibility = model.PreviousPm != null ? Visibility.Visible : Visibility.Collapsed;
        LastPmButton.Content = model.LastPm is { } lastPm ? $"{AppResources.LastPm}: {lastPm.FormName} ({lastPm.CompletedString})" : null;
        LastPmButton.Visibility = model.LastPm != null ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// A null value is shown as an empty string and collapses the row. A whitespace-only value such
    /// as "  " is kept as the value text but also collapses the row.
    /// </summary>
    private static void SetEntry(Layouts.DetailsEntryLayout entry, string name, string? value)
    {
        entry.EntryName = name;
        entry.EntryValue = value ?? string.Empty;
        entry.Visibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Follows the same rules as the overload above, for the other row layout type.
    /// </summary>
    private static void SetEntry(Layouts.DetailsShowMoreValueEntryLayout entry, string name, string? value)
    {
        entry.EntryName = name;
        entry.EntryValue = value ?? string.Empty;
        entry.Visibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        // The base runs before the helpers are registered, and OnDeactivated unregisters them
        // before calling the base, so the two steps are undone in reverse order.
        base.OnActivated(disposables);
        // Each helper registered here has a matching unregister call in OnDeactivated.
        ScrollViewerHelper.EnableContentHitTestHandling(ContentScrollViewer);
        RadButtonTouchHelper.RegisterButtonTouchEvents(this);
    }

    protected override void OnDeactivated()
    {
        ScrollViewerHelper.DisableContentHitTestHandling(ContentScrollViewer);
        RadButtonTouchHelper.UnregisterButtonTouchEvents(this);
        base.OnDeactivated();
    }
    
    private void OnRelatedCaseSelected(TaskCaseListModel? model)
    {
        if (ViewModel == null)
        {
            return;
        }
        
        // The picked case goes to the command as it is, including a null.
        ViewModel.ShowRelatedCaseCommand.InvokeCommand(model);
    }
}
