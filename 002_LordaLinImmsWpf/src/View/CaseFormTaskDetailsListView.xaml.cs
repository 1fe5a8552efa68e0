/*
 * Details panel for a single form task. It binds the open and reset buttons to the view model's
 * commands. For every non-null Model value, on the main thread, it fills the title, six labelled
 * entries and the button texts. The button layout depends on which of the two buttons show: both
 * share the row with facing margins, and a lone button spans two grid columns.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "CaseFormTaskDetailsWindow.CaseFormTaskDetailsContent")]
public sealed partial class CaseFormTaskDetailsListView : UserControlView<CaseFormTaskDetailsListViewModel>
{
    public CaseFormTaskDetailsListView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel != null)
        {
            this.BindCommand(ViewModel, vm => vm.OpenFormCommand, v => v.OpenFormButton)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ResetCommand, v => v.ResetButton)
                .DisposeWith(disposables);
            // Reset shows only while the view model's CanResetFormTask says the task may be reset.
            this.OneWayBind(ViewModel, vm => vm.CanResetFormTask, v => v.ResetButton.Visibility,
                    canReset => canReset ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposables);
        }

        // Null models are filtered out, so UpdateUi always receives a model; it checks ViewModel
        // again itself.
        ViewModel?.WhenAnyValue(vm => vm.Model)
            .Where(model => model != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);
    }

    private void UpdateUi(Imms.Models.FormTaskDetailsModel model)
    {
        if (ViewModel is null)
        {
            return;
        }

        // The title, statuses and descriptions of the form task; a fact the model leaves empty
        // (e.g. the updated info before the task starts) collapses its row.
        TitleHeader.HeaderText = model.Title;
        SetEntry(FormStatusEntry, AppResources.FormStatus, model.FormStatus);
        SetEntry(EntityStatusEntry, AppResources.ForCaseStatus, model.EntityStatus);
        SetEntry(DescriptionEntry, AppResources.Description, model.Description);
        SetEntry(CompletionDescriptionEntry, AppResources.CompletionDescription, model.CompletionDescription);
        SetEntry(UpdatedEntry, AppResources.UpdatedOn, model.Updated);
        SetEntry(UpdatedByEntry, AppResources.UpdatedBy, model.UpdatedBy);

        // The two buttons get their texts and the open-form button shows as
        // ShowOpenFormButton says.
        OpenFormButton.Content = AppResources.OpenForm;
        OpenFormButton.Visibility = model.ShowOpenFormButton ? Visibility.Visible : Visibility.Collapsed;
        ResetButton.Content = AppResources.ResetForm;

        // With both buttons, margins of 8 on their facing sides leave a gap of 16 between their
        // columns. Open alone spans both columns, and reset alone moves to column 0 and spans two.
        // With neither button, the layout is left as it is.
        if (ViewModel.CanResetFormTask && model.ShowOpenFormButton)
        {
            OpenFormButton.Margin = new Thickness(0, 0, 8, 0);
            ResetButton.Margin = new Thickness(8, 0, 0, 0);
        }
        else if (model.ShowOpenFormButton)
        {
            OpenFormButton.SetValue(Grid.ColumnSpanProperty, 2);
        }
        else if (ViewModel.CanResetFormTask)
        {
            ResetButton.SetValue(Grid.ColumnProperty, 0);
            ResetButton.SetValue(Grid.ColumnSpanProperty, 2);
        }
    }

    /// <summary>
    /// Name and value are always written, with a null value stored as an empty string. The row
    /// collapses when the value is null, empty or whitespace, e.g. "  ".
    /// </summary>
    private static void SetEntry(DetailsEntryLayout entry, string name, string? value)
    {
        entry.EntryName = name;
        entry.EntryValue = value ?? string.Empty;
        entry.Visibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
    }
}
