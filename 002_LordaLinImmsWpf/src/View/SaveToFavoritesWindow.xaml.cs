/*
 * Modal form window, owned by MainWindow, for saving to favorites. When a view model is attached,
 * it starts the model's change monitoring and gives the name field a visible clear button.
 */
using System.Reactive.Disposables;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = nameof(SaveToFavoritesWindow), Modal = true, OwnerId = nameof(MainWindow))]
public sealed partial class SaveToFavoritesWindow : BaseFormWindow<SaveToFavoritesViewModel>
{
    public SaveToFavoritesWindow()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);
        ViewModel?.Model.StartChangeMonitoring();
        NameTextEntryLayout.EntryValueLayout.IsClearButtonVisible = true;
        // Clearing sets the input field's Value to an empty string rather than null.
        NameTextEntryLayout.EntryValueLayout.ClearCommand =
            new Telerik.Windows.Controls.DelegateCommand(_ => NameTextEntryLayout.EntryValueLayout.TextInputField.Value = string.Empty);
    }
}
