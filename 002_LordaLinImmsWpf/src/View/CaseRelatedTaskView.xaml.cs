/*
 * Shows the task tied to the view model's current model as one clickable layout, rebuilt each time
 * that model changes. When a view model is attached, the view watches its Model, drops values with
 * no TaskModel and moves the rest onto the UI thread. The subscription is disposed with the
 * supplied disposables. Clicking the layout runs the view model's ShowTaskCommand.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using Telerik.Windows.Controls.Map;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for CaseRelatedTaskView.xaml.
/// </summary>
public partial class CaseRelatedTaskView
{
    /// <summary>
    /// Initializes a new instance of the CaseRelatedTaskView class.
    /// </summary>
    public CaseRelatedTaskView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(
        System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        var observable = ViewModel?
            .WhenAnyValue(it => it.Model)
            .Where(model => model?.TaskModel != null)
            .Select(model => model.TaskModel!)
            .ObserveOn(RxApp.MainThreadScheduler);
        // A missing view model gives a null observable, so no subscription is made for it.
        if (observable is null)
            return;

        observable.Subscribe(UpdateUi)
            .DisposeWith(disposables);
    }

    private void UpdateUi(TaskModel model)
    {
        // Clearing first keeps at most one task layout in the container after each update.
        TaskContainer.Children
            .RemoveAll();

        var layout = new WorkflowListItemLayout(model);
        layout.Click += OnTaskClick;
        TaskContainer.Children.Add(layout);
    }

    private void OnTaskClick(object sender, RoutedEventArgs args)
    {
        var viewModel = ViewModel;
        if (viewModel is null)
            return;

        viewModel.ShowTaskCommand.InvokeCommand(Unit.Default);
    }
}
