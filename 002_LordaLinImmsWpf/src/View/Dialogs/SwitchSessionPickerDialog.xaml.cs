/*
 * Modal dialog that lists sessions to switch to. The view model's Models are bound into a local
 * collection on the main thread and shown in a RadListBox, and choosing an entry runs
 * SwitchSessionCommand with that model.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using Telerik.Windows.Input.Touch;

namespace LordaLin.Imms.Wpf.View.Dialogs;

[WindowPresentation(WindowId = nameof(SwitchSessionPickerDialog), Modal = true)]
public partial class SwitchSessionPickerDialog : WindowView<SwitchSessionPickerViewModel>
{
    private readonly RadListBoxSelectionHandler<SwitchSessionPickerModel> selectionHandler;

    private readonly IObservableCollection<SwitchSessionPickerModel> models =
        new ObservableCollectionExtended<SwitchSessionPickerModel>();

    public SwitchSessionPickerDialog()
    {
        InitializeComponent();
        // Entries count as the same when their ServerUri values match; the null-conditional access
        // makes two null models equal.
        selectionHandler = new RadListBoxSelectionHandler<SwitchSessionPickerModel>(SwitchSessionsList,
            (x, y) => x?.ServerUri == y?.ServerUri,
            false);
        // Turns off touch swipe handling on the list's scroll viewer.
        TouchManager.SetScrollViewerSwipeMode(SwitchSessionsList, ScrollViewerSwipeMode.None);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is not { } c)
        {
            return;
        }

        c.Models.BindOnMainThread(models, disposables);

        SwitchSessionsList.ItemsSource = models;
        // Reads ViewModel when the selection happens, so if no view model is present then, the
        // command is skipped.
        selectionHandler.SelectionChanged = model => ViewModel?.SwitchSessionCommand.InvokeCommand(model);
    }
}
