/*
 * A coloring-value row in the work activity list that bolds itself while it is the selected value.
 * Its Indented flag is fixed at construction. Each change of the view model's SelectedModel sets
 * the name to semi-bold when that model is the row's own and back to normal otherwise.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

public class DrawingCustomColoringValueItem : WorkActivityStateItem
{
    private bool indented;

    #region Public Properties

    public bool Indented { get => indented; set => SetProperty(ref indented, value); }

    #endregion

    public DrawingCustomColoringValueItem(DrawingCustomColoringValueModel model,
        WorkActivityListViewModel viewModel, Action<BaseFilterStateModel> onItemClickedAction, bool indented) :
        base(model, viewModel, onItemClickedAction)
    {
        Indented = indented;

        // WhenAnyValue emits the current selection at once, so the weight is right before any
        // change.
        viewModel.WhenAnyValue(vm => vm.SelectedModel)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateColoringValueItem)
            .DisposeWith(Disposables);
    }

    private void UpdateColoringValueItem(DrawingCustomColoringValueModel? model) =>
        NameFontWeight = Model == model ? FontWeights.SemiBold : FontWeights.Normal;
}
