/*
 * Drives the modal task-actions window from its view model. The custom-field controls are rebuilt
 * whenever a non-null model arrives or the model's RefreshUiToggle changes, the error list is
 * redrawn whenever ErrorMessages changes, and the action buttons, warning and foldable description
 * are bound. Every subscription is added to the disposables passed in, and the custom-field
 * builder gets the same set, so all of it ends together when the view model changes. Callbacks
 * move to the main thread before they touch controls.
 */
using System;
using System.Reactive.Disposables;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Extensions;
using ReactiveUI;
using System.Linq;
using System.Reactive.Linq;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for DeviceTaskActionsWindow.xaml.
/// </summary>
[WindowPresentation(WindowId = "DeviceTaskActionsWindow", Modal = true)]
public sealed partial class DeviceTaskActionsWindow : BaseFormWindow<DeviceTaskActionsViewModel>
{
    public DeviceTaskActionsWindow()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is { } viewModel)
        {
            // Null models are filtered out so clearing the model does not start a rebuild;
            // ObserveOn puts the rebuild on the UI thread because it adds controls.
            viewModel.WhenAnyValue(vm => vm.Model)
                .Where(model => model != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateUi(disposables))
                .DisposeWith(disposables);
        }

        if (ViewModel is { } viewModel2)
        {
            // Reruns the same rebuild when RefreshUiToggle changes, so the custom fields can be
            // redrawn without a new model being assigned.
            viewModel2.WhenAnyValue(vm => vm.Model.RefreshUiToggle)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateUi(disposables))
                .DisposeWith(disposables);
        }

        if (ViewModel is { } viewModel3)
        {
            // Connect emits a change set on each edit of ErrorMessages; its contents are ignored
            // and the whole list is redrawn from Items.
            viewModel3.ErrorMessages.Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateErrorMessages())
                .DisposeWith(disposables);
        }

        if (ViewModel is { } viewModel4)
        {
            // Each button is enabled while its command can run: the model's visibility flag for
            // that action, and no other action running.
            this.BindCommand(viewModel4, vm => vm.OpenFormCommand, v => v.OpenFormButton).DisposeWith(disposables);
            this.BindCommand(viewModel4, vm => vm.CompleteCommand, v => v.CompleteButton).DisposeWith(disposables);
            this.BindCommand(viewModel4, vm => vm.SaveCommand, v => v.SaveButton).DisposeWith(disposables);
            this.BindCommand(viewModel4, vm => vm.PauseCommand, v => v.PauseButton).DisposeWith(disposables);
            this.BindCommand(viewModel4, vm => vm.ResumeCommand, v => v.ResumeButton).DisposeWith(disposables);
            this.BindCommand(viewModel4, vm => vm.UnableToPerformCommand, v => v.UnableToPerformButton).DisposeWith(disposables);
            this.BindCommand(viewModel4, vm => vm.ResetCommand, v => v.ResetButton).DisposeWith(disposables);
            this.BindCommand(viewModel4, vm => vm.ShowCaseCommand, v => v.ShowCaseButton).DisposeWith(disposables);
            this.BindCommand(viewModel4, vm => vm.ShowFormCommand, v => v.ShowFormButton).DisposeWith(disposables);
            this.BindCommand(viewModel4, vm => vm.ShowAccModelCommand, v => v.AccModelButton).DisposeWith(disposables);
            this.OneWayBind(viewModel4, vm => vm.Model.Warning, v => v.Warning.Text).DisposeWith(disposables);
            // The task description folds under its header; the fold is remembered per task template.
            this.OneWayBind(viewModel4, vm => vm.CollapseExpandDescriptionCommand, v => v.DescriptionHeader.ExpandCollapseClickCommand, command => (System.Windows.Input.ICommand)command!).DisposeWith(disposables);
            this.OneWayBind(viewModel4, vm => vm.Model.IsDescriptionCollapsed, v => v.DescriptionHeader.IsEntryCollapsed).DisposeWith(disposables);
            this.OneWayBind(viewModel4, vm => vm.Model.Description, v => v.DescriptionHeader.Visibility,
                description => string.IsNullOrWhiteSpace(description) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible).DisposeWith(disposables);
            this.OneWayBind(viewModel4, vm => vm.Model.Description, v => v.Description.Text).DisposeWith(disposables);
            // The body shows only when there is text and the header is not folded: text Check
            // seals with isCollapsed false gives Visible, while the same text folded, or blank
            // text, gives Collapsed.
            viewModel4.WhenAnyValue(vm => vm.Model.Description, vm => vm.Model.IsDescriptionCollapsed,
                    (description, isCollapsed) => string.IsNullOrWhiteSpace(description) || isCollapsed ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.Description.Visibility)
                .DisposeWith(disposables);
        }
    }

    /// <summary>
    /// Rebuilds the custom-field controls from the view model's CustomFieldsModel, file manager and
    /// autocomplete provider; the callback lets the fields call the model's SetNeedsUiRefresh, and
    /// whatever AddCustomFields registers on the passed disposables lives until the view model is
    /// replaced.
    /// </summary>
    private void UpdateUi(CompositeDisposable disposables)
    {
        // Callbacks arrive through the scheduler, so the view model may be null by then; nothing
        // is rebuilt in that case.
        if (ViewModel == null)
        {
            return;
        }

        // Add the appropriate custom fields
        CustomFieldsContainer.AddCustomFields(
            ViewModel.CustomFieldsModel.EntityDetails,
            ViewModel.CustomFieldFileManager,
            ViewModel.AutoCompleteProvider,
            ViewModel.CustomFieldsModel,
            () => ViewModel?.Model?.SetNeedsUiRefresh(),
            disposables);
    }

    private void UpdateErrorMessages()
    {
        if (ViewModel == null)
        {
            return;
        }

        // The spread copies the current items into a new collection, so the container gets a
        // snapshot rather than the live list.
        ErrorContainer?.Refresh([.. ViewModel.ErrorMessages.Items]);

        if (ViewModel.ErrorMessages.Items.Any())
        {
            // Scrolls only when at least one error exists; an empty list leaves the scroll
            // position as it is.
            ScrollViewer.ScrollToBottom();
        }
    }
}
