/*
 * Shows a modal form as numbered tabs, one per page view model, and maps the view model's flags
 * onto the form action buttons. Three subscriptions are set up each time a view model is attached,
 * and all run on the main thread. A non-null Model creates the tabs and refreshes the buttons.
 * Changes to the visible pages rebuild the tab source and its headers. Changes to the reset,
 * update, unable-to-perform and saved-by flags refresh the buttons again. Selecting a tab writes
 * its index back to Model.PageNumber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = "NativeFormWindow", OwnerId = "MainWindow", Modal = true)]
public sealed partial class NativeFormWindow : BaseFormWindow<NativeFormViewModel>
{
    /// <summary>
    /// Holds the tab for every page, hidden or not: UpdatePages creates them, UpdateVisiblePages
    /// filters them and Dispose disposes their page views.
    /// </summary>
    private List<RadTabItem> _tabs = new();

    public NativeFormWindow()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // The null filter keeps UpdateUi from running before a Model exists, since
        // UpdateActionButtons reads Model members.
        ViewModel?.WhenAnyValue(vm => vm.Model)
            .Where(model => model is not null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateUi())
            .DisposeWith(disposables);

        // Fires on each change to the visible-page collection; it can only show tabs that
        // UpdatePages has already created.
        ViewModel?.VisiblePageViewModels.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateVisiblePages())
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.Model.CanFormBeReset, vm => vm.Model.CanFormBeUpdated, vm => vm.Model.CanFormBeUnableToPerform, vm => vm.Model.FormSavedUser, vm => vm.Model.FormSavedDate)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateActionButtons())
            .DisposeWith(disposables);
    }

    public override void Dispose()
    {
        // Page views are disposed first, then the base window.
        _tabs.ForEach(it =>
        {
            (it.Content as NativeFormPageView)?.Dispose();
        });

        base.Dispose();
    }

    protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
    {
        // A forced close skips both the CanClose check and the close command.
        if (ViewModel is null || ViewModel.ForceClose)
            return;

        // When CanClose is false the close is cancelled, but CloseCommand still runs in either
        // case, so the view model carries out or refuses the close itself.
        if (!ViewModel.CanClose)
            args.Cancel = true;

        ViewModel?.CloseCommand.InvokeCommand();
    }

    private void UpdateUi()
    {
        UpdatePages();
        UpdateActionButtons();
    }

    private void UpdatePages()
    {
        if (ViewModel is null)
            return;

        // Tabs are built only while the list is empty, so a later Model keeps the existing page
        // views.
        if (!_tabs.Any())
        {
            _tabs = ViewModel.PageViewModels.Select(it => new RadTabItem { Content = new NativeFormPageView { ViewModel = it } }).ToList();
        }
    }

    private void UpdateVisiblePages()
    {
        // Headers are 1-based over visible tabs only; with pages A, B, C and B hidden, A gets "1"
        // and C gets "2".
        var tabs = _tabs.Where(it => it.Content is NativeFormPageView { ViewModel.IsVisible: true }).ToList();

        var index = 1;
        foreach (var tab in tabs)
        {
            tab.Header = $"{index}";
            index++;
        }

        TabControl.ItemsSource = tabs;

        // PageNumber indexes visible tabs; with 3 tabs a PageNumber of 3 is out of range and
        // leaves the selection unchanged.
        if (ViewModel is not null && TabControl.Items.Count > ViewModel.Model.PageNumber)
            TabControl.SelectedIndex = ViewModel.Model.PageNumber;
    }

    private void UpdateActionButtons()
    {
        if (ViewModel is null)
            return;

        // Cancel closes as the window's own close does; the actions menu (copy from previous,
        // clear) is offered as on the PDF form.
        FormActions.CancelCommand = ViewModel.CloseCommand;
        FormActions.IsActionsVisible = ViewModel.DisplayType != FormDisplayType.ReadOnlyNoActions && ViewModel.Model.ShowMenuActionsButton;
        // Clear is offered only when the actions menu itself is shown.
        FormActions.ClearCommand = FormActions.IsActionsVisible ? ViewModel.ClearFormCommand : null;

        FormActions.MenuResetCommand = ViewModel.Model.ShowMenuResetButton && ViewModel.DisplayType != FormDisplayType.ReadOnlyNoActions ? ViewModel.ResetFormCommand : null;
        FormActions.ShowCasesCommand = ViewModel.Model.ShowMenuCasesButton && ViewModel.DisplayType != FormDisplayType.ReadOnlyNoActions ? ViewModel.ShowCasesCommand : null;
        FormActions.CopyFromPreviousCommand = ViewModel.Model.CanCopyFromPrevious ? ViewModel.CopyFromPreviousCommand : null;
        FormActions.UnableToPerformCommand = ViewModel.Model.CanFormBeUnableToPerform ? ViewModel.UnableToPerformFormCommand : null;
        FormActions.ResetCommand = ViewModel.Model.CanFormBeReset ? ViewModel.ResetFormCommand : null;
        // The reset section appears only when CanFormBeReset supplied a command.
        FormActions.IsResetSectionVisible = FormActions.ResetCommand != null;

        // Save and the statuses in its menu are offered on an editable form only; the menu also
        // opens for the reset alone (the menu reset of a form that can no longer be updated, which
        // is therefore shown read-only).
        var isEditable = ViewModel.IsEditable;
        // Because && binds tighter than ||, this reads (editable and ShowMenuSaveButton) or a menu
        // reset exists.
        FormActions.IsSaveVisible = isEditable && ViewModel.Model.ShowMenuSaveButton || FormActions.MenuResetCommand != null;
        FormActions.CompleteCommand = isEditable && ViewModel.Model.CanFormBeUpdated ? ViewModel.CompleteFormCommand : null;
        FormActions.IsInProgressVisible = isEditable && ViewModel.Model.CanFormBeUpdated && ViewModel.Model.CanFormBeInProgress;
        // "In progress" saves through SaveFormCommand.
        FormActions.InProgressCommand = FormActions.IsInProgressVisible ? ViewModel.SaveFormCommand : null;
        FormActions.IsPauseVisible = isEditable && ViewModel.Model.CanFormBePaused;
        FormActions.PauseCommand = FormActions.IsPauseVisible ? ViewModel.PauseFormCommand : null;
        FormActions.IsResumeVisible = isEditable && ViewModel.Model.CanFormBeResumed;
        FormActions.ResumeCommand = FormActions.IsResumeVisible ? ViewModel.ResumeFormCommand : null;
        FormActions.IsUnableToPerformVisible = isEditable && ViewModel.Model.CanFormBeUnableToPerform;
        FormActions.UnableToPerformText = AppResources.UnableToPerform;
    }

    private void PageChanged(object sender, RadSelectionChangedEventArgs e)
    {
        // Ignores a cleared selection (-1) and a selection already equal to PageNumber, such as
        // the one UpdateVisiblePages sets, so no write-back loop occurs.
        if (ViewModel is null || TabControl.SelectedIndex < 0 || TabControl.SelectedIndex == ViewModel.Model.PageNumber)
            return;

        ViewModel.Model.PageNumber = TabControl.SelectedIndex;
    }
}
