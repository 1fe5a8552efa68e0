using System.Reactive.Disposables;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Extensions;
using LordaLin.Imms.Wpf.View.Layouts;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for DeviceTaskDetailsListView.xaml.
/// </summary>
[ContentPresentation(ContentId = "NavigationView.NavRightView", Tag = "RightFrame")]
public sealed partial class DeviceTaskDetailsListView : UserControlView<DeviceTaskDetailsListViewModel>
{
    private readonly RadListBoxSelectionHandler<TaskCaseListModel> selectionHandler;
    private readonly IObservableCollection<TaskCaseListModel> relatedCases = new ObservableCollectionExtended<TaskCaseListModel>();

    public DeviceTaskDetailsListView()
    {
        InitializeComponent();

        // Items are matched by Id rather than by reference, so a selection still matches after the
        // list is rebuilt with new objects.
        selectionHandler = new RadListBoxSelectionHandler<TaskCaseListModel>(CaseList, (x, y) => x?.Id == y?.Id, false);
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // The red due date is set only once, when the view model is attached; the brush is never
        // reset if the task stops being past due.
        if (ViewModel?.Model is { IsPastDue: true })
        {
            DueDate.EntryValueColor = System.Windows.Media.Brushes.Red;
        }

        if (ViewModel is { } viewModel)
        {
            viewModel.RelatedCases.BindOnMainThread(relatedCases, disposables);

            this.BindCommand(viewModel, vm => vm.ShowActionsCommand, v => v.ShowActionsButton).DisposeWith(disposables);
            this.BindCommand(viewModel, vm => vm.ViewFormCommand, v => v.ViewFormButton).DisposeWith(disposables);
            this.BindCommand(viewModel, vm => vm.ResetCommand, v => v.ResetButton).DisposeWith(disposables);
            this.BindCommand(viewModel, vm => vm.CreateRelatedCaseCommand, v => v.CreateRelatedCaseButton).DisposeWith(disposables);
            this.BindCommand(viewModel, vm => vm.ShowAccModelCommand, v => v.ShowAccModelButton).DisposeWith(disposables);
        }

        // The list is bound to the local collection, which is filled on the main thread, not to
        // the view model's source.
        CaseList.ItemsSource = relatedCases;

        selectionHandler.SelectionChanged = model => ViewModel?.ShowRelatedCaseCommand.InvokeCommand(model);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Touch handling is added on activation and removed on deactivation, so it stays in step
        // with the view's visibility.
        ScrollViewerHelper.EnableContentHitTestHandling(ContentScrollViewer);
        RadButtonTouchHelper.RegisterButtonTouchEvents(this);
    }

    protected override void OnDeactivated()
    {
        ScrollViewerHelper.DisableContentHitTestHandling(ContentScrollViewer);
        RadButtonTouchHelper.UnregisterButtonTouchEvents(this);

        base.OnDeactivated();
    }
}
