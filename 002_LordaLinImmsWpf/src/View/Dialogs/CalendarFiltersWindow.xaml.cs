using System.Reactive.Disposables;
using LordaLin.Imms.Models;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Dialogs;

/// <summary>
/// Interaction logic for CalendarFiltersWindow.xaml.
/// </summary>
[WindowPresentation(WindowId = nameof(CalendarFiltersWindow), Modal = true)]
public sealed partial class CalendarFiltersWindow
{
    /// <summary>
    /// Shown modal.
    /// </summary>
    public CalendarFiltersWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The assignee choice shows the model's type; the toggles and buttons are bound in XAML.
    /// </summary>
    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        this.OneWayBind(ViewModel, vm => vm.Model.Type, v => v.AllRadioButton.IsChecked, type => type == CalendarFiltersModel.AssigneeType.All)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.Type, v => v.MyRadioButton.IsChecked, type => type == CalendarFiltersModel.AssigneeType.My)
            .DisposeWith(disposables);
        this.OneWayBind(ViewModel, vm => vm.Model.Type, v => v.SelectedRadioButton.IsChecked, type => type == CalendarFiltersModel.AssigneeType.Selected)
            .DisposeWith(disposables);
    }
}
