/*
 * Shows a bulk update form with a description entry and, for each state, sections built in code
 * for the state reason and the expected release date, each with an optional error line. On
 * activation it subscribes to three things on the UI thread: a new model instance, a change of the
 * model's RefreshUiToggle, and a change of its error messages. The first two rebuild the state
 * list, and the third only refreshes the error panel. The button set is picked once, from
 * ShowFormMenu as it stands at activation, and change monitoring on the model is started as the
 * last setup step.
 */
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Adorners;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;


namespace LordaLin.Imms.Wpf.View;


[ContentPresentation(ContentId = "BulkActionWindow.BulkActionContent")]
public partial class BulkActionUpdateDetailsView : UserControlView<BulkActionUpdateDetailsViewModel>
{
    public BulkActionUpdateDetailsView()
    {
        InitializeComponent();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // WhenAnyValue emits the current model on subscription, so this also does the first build;
        // DistinctUntilChanged skips re-emissions of the same instance.
        ViewModel?
            .WhenAnyValue(vm => vm.Model)
            .DistinctUntilChanged()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateUi())
            .DisposeWith(disposables);

        // Lets the model request a rebuild of the state sections while the same model instance
        // stays bound.
        ViewModel?
            .WhenAnyValue(vm => vm.Model.RefreshUiToggle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateUi())
            .DisposeWith(disposables);

        // Error changes touch only the error panel and the scroll position, not the state
        // sections.
        ViewModel?
            .WhenAnyValue(vm => vm.Model.ErrorMessages)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateErrorMessages())
            .DisposeWith(disposables);

        // The subscriptions above skip quietly through the null-conditional calls; from here on
        // ViewModel is used directly, so the rest of the setup needs it.
        if (ViewModel is null) { return; }

        // Sets the label, caps the length at BaseUpdateModel.DescriptionMaxLength and offers
        // earlier comment values as suggestions.
        DescriptionContainer.EntryName                 = BulkActionUpdateDetailsModel.DescriptionHint;
        DescriptionContainer.EntryValueLayout.SetMaxLength(BaseUpdateModel.DescriptionMaxLength);
        DescriptionContainer.EntryValueLayout.AutoCompleteItemSource = ViewModel.PreviousCommentValues;

        // The required description.
        this.Bind(ViewModel, vm => vm.Model.Description, v => v.DescriptionContainer.EntryValue)
            .DisposeWith(disposables);

        // When forms can be opened after the save (ShowFormMenu), "Save and open form" / "Save and
        // close" replace the plain Save and Cancel.
        var showFormMenu = ViewModel.Model.ShowFormMenu;
        SaveButton.Visibility = showFormMenu ? Visibility.Collapsed : Visibility.Visible;
        CancelButton.Visibility = showFormMenu ? Visibility.Collapsed : Visibility.Visible;
        SaveFormActions.Visibility = showFormMenu ? Visibility.Visible : Visibility.Collapsed;
        // The form-action control takes the commands as plain properties rather than through
        // BindCommand; its cancel reuses the same CloseIfNotDirtyCommand as the plain Cancel
        // button.
        SaveFormActions.SaveOpenFormCommand = ViewModel.SaveOpenFormCommand;
        SaveFormActions.SaveCloseCommand = ViewModel.SaveCloseCommand;
        SaveFormActions.CancelCommand = ViewModel.CloseIfNotDirtyCommand;
        this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.SaveButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.CloseIfNotDirtyCommand, v => v.CancelButton)
            .DisposeWith(disposables);

        ViewModel.Model.StartChangeMonitoring();
    }

    private void UpdateUi()
    {
        if (ViewModel is null) { return; }

        // Each call rebuilds the whole list from scratch, so old layouts and their commands are
        // dropped before the new ones are added.
        StateListContainer.Children.RemoveAll();

        foreach (var state in ViewModel.Model.States)
        {
            var layoutItems = new List<UIElement>();

            if (ViewModel.Model.IsStateReasonAvailable(state.Id))
            {
                // Clicking opens the reason picker for this state's id; delete clears the reason
                // by saving null for that state.
                var stateReasonLayout = new FormClickableValueEntryLayout
                {
                    EntryName    = ViewModel.Model.StateReasonName(state.Id),
                    EntryValue   = ViewModel.Model.StateReasonValue(state.Id),
                    ClickCommand = ReactiveCommand.Create(() => ViewModel.ShowStateReasonsCommand.InvokeCommand(state.Id)),
                    DeleteButtonVisibility = ViewModel.Model.IsStateReasonDeleteButtonVisible(state.Id) ? Visibility.Visible : Visibility.Collapsed,
                    DeleteCommand = ReactiveCommand.Create(() => ViewModel.Model.SaveStateReason(state.Id, null))
                };
                
                layoutItems.Add(stateReasonLayout);

                // The error line goes right under the entry it belongs to.
                var error = ViewModel.Model.StateReasonError(state.Id);
                if (!string.IsNullOrEmpty(error))
                {
                    layoutItems.Add(new ErrorMessageLayout { ErrorText = error });
                }
            }

            if (ViewModel.Model.IsExpectedReleaseDateVisible(state.Id))
            {
                // A picked date is saved straight to the model; delete saves null for this state.
                var releaseDateLayout = new FormDateEntryLayout
                {
                    EntryName         = ViewModel.Model.ExpectedReleaseDateName(state.Id),
                    EntryValue        = ViewModel.Model.ExpectedReleaseDateValue(state.Id),
                    OnDateSelected    = date => ViewModel.Model.SaveExpectedReleaseDate(state.Id, date),
                    DeleteButtonVisibility = ViewModel.Model.IsExpectedReleaseDateDeleteButtonVisible(state.Id) ? Visibility.Visible : Visibility.Collapsed,
                    DeleteCommand     = ReactiveCommand.Create(() => ViewModel.Model.SaveExpectedReleaseDate(state.Id, null))
                };
                
                layoutItems.Add(releaseDateLayout);

                var error = ViewModel.Model.ExpectedReleaseDateError(state.Id);
                if (!string.IsNullOrEmpty(error))
                {
                    layoutItems.Add(new ErrorMessageLayout { ErrorText = error });
                }
            }
            
            // A state with neither a reason nor a release date gets no header either. For example,
            // two states of which only one has a reason produce one header and one entry.
            if (layoutItems.Count == 0) { continue; }
                
            var header = new SectionHeaderLayout();
            header.SetHeader(state.Name);
            StateListContainer.Children.Add(header);

            StateListContainer.Children.AddRange(layoutItems);
        }
    }

    /// <summary>
    /// Scrolls to the end whenever at least one message is present, not only when the list has
    /// grown.
    /// </summary>
    private void UpdateErrorMessages()
    {
        if (ViewModel is null) { return; }

        // If ErrorContainer is null, the refresh is skipped but the scroll still runs.
        ErrorContainer?.Refresh(ViewModel.Model.ErrorMessages);

        if (ViewModel.Model.ErrorMessages.Any())
        {
            ScrollViewer.ScrollToBottom();
        }
    }
}
