/*
 * Mirrors the view model's work packages on the main thread into a local collection shown in
 * WorkPackageList, and turns a selection into SelectWorkPackageCommand with the package's id.
 */
using System.Reactive.Disposables;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Picks a work package for a drawing; the chosen package's id is the view model's result.
/// </summary>
[WindowPresentation(WindowId = nameof(SplnxWorkPackageListWindow), Modal = true)]
public sealed partial class SplnxWorkPackageListWindow : WindowView<SplnxWorkPackageListViewModel>
{
    private readonly IObservableCollection<SplnxWorkPackageListModel> workPackages = new ObservableCollectionExtended<SplnxWorkPackageListModel>();
    private readonly RadListBoxSelectionHandler<SplnxWorkPackageListModel> selectionHandler;

    public SplnxWorkPackageListWindow()
    {
        InitializeComponent();
        // Items are compared by Id; two null items match, because null == null is true.
        selectionHandler = new RadListBoxSelectionHandler<SplnxWorkPackageListModel>(
            WorkPackageList, (x, y) => x?.Id == y?.Id, allowSameSelection: false);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is null)
        {
            return;
        }

        ViewModel.WorkPackages.BindOnMainThread(workPackages, disposables);
        WorkPackageList.ItemsSource = workPackages;
        // ViewModel is read only when the selection fires, so once it is null a selection does
        // nothing.
        selectionHandler.SelectionChanged = model => ViewModel?.SelectWorkPackageCommand.InvokeCommand(model.Id);
    }
}
