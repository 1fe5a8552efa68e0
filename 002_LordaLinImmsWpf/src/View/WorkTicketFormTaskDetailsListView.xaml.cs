using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Object used to present work ticket form task details within a window presentation. This object is used to host the
/// <see cref="WorkTicketFormTaskDetailsListViewModel"/> object model.
/// </summary>
[ContentPresentation(
    ContentId = nameof(WorkTicketFormTaskDetailsWindow) + "." + nameof(WorkTicketFormTaskDetailsWindow.WorkTicketFormTaskDetailsContent)
)]
public sealed partial class WorkTicketFormTaskDetailsListView: UserControlView<WorkTicketFormTaskDetailsListViewModel>
{
    /// <summary>
    /// Default public constructor for the user control, which initializes its components.
    /// </summary>
    public WorkTicketFormTaskDetailsListView()
    {
        InitializeComponent();
    }
    
    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        
        if (ViewModel is null) return;
        
        this.BindCommand(ViewModel, vm => vm.OpenFormCommand, v => v.OpenFormButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ResetCommand, v => v.ResetButton)
            .DisposeWith(disposables);
        // Reset shows only while the view model's CanResetFormTask says the task may be reset.
        this.OneWayBind(ViewModel, vm => vm.CanResetFormTask, v => v.ResetButton.Visibility,
                canReset => canReset ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposables);
        
        ViewModel.WhenAnyValue(vm => vm.Model)
            .Where(model => model is not null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);
    }

    /// <summary>
    /// Three layouts: with both buttons each takes its own column and inner margins give an 16-unit
    /// gap; with one button it spans both columns.
    /// </summary>
    private void UpdateUi(FormTaskDetailsModel model)
    {
        if (ViewModel is null) return;

        // The title, statuses and descriptions of the form task; a fact the model leaves empty
        // (e.g. the updated info before the task starts) collapses its row.
        TitleHeader.HeaderText = model.Title;
        SetEntry(FormStatusEntry, AppResources.FormStatus, model.FormStatus);
        SetEntry(EntityStatusEntry, AppResources.ForWorkTicketStatus, model.EntityStatus);
        SetEntry(DescriptionEntry, AppResources.Description, model.Description);
        SetEntry(CompletionDescriptionEntry, AppResources.CompletionDescription, model.CompletionDescription);
        SetEntry(UpdatedEntry, AppResources.UpdatedOn, model.Updated);
        SetEntry(UpdatedByEntry, AppResources.UpdatedBy, model.UpdatedBy);

        // The two buttons get their texts and the open-form button shows as
        // ShowOpenFormButton says.
        OpenFormButton.Content = AppResources.OpenForm;
        OpenFormButton.Visibility = model.ShowOpenFormButton ? Visibility.Visible : Visibility.Collapsed;
        ResetButton.Content = AppResources.ResetForm;
        
        // Margins and spans are never restored, so a change in the flags after the first update
        // can keep the earlier layout.
        if (ViewModel.CanResetFormTask && model.ShowOpenFormButton)
        {
            OpenFormButton.Margin = new Thickness(0, 0, 8, 0);
            ResetButton.Margin = new Thickness(8, 0, 0, 0);
        }
        else if (model.ShowOpenFormButton)
        {
            // With only the reset button, it is moved to column 0 before it spans, since a span
            // from column 1 would only cover one column.
            OpenFormButton.SetValue(Grid.ColumnSpanProperty, 2);
        }
        else if (ViewModel.CanResetFormTask)
        {
            ResetButton.SetValue(Grid.ColumnProperty, 0);
            ResetButton.SetValue(Grid.ColumnSpanProperty, 2);
        }
    }

    private static void SetEntry(DetailsEntryLayout entry, string name, string? value)
    {
        entry.EntryName = name;
        entry.EntryValue = value ?? string.Empty;
        entry.Visibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
    }
}
