/*
 * Rebuilds a list of completed task rows every time the ViewModel's Model changes. Clicking a row
 * runs TaskDetailsCommand for that row's task.
 */
using System;
using System.Drawing;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.View.Layouts;

namespace LordaLin.Imms.Wpf.View;

public partial class WorkTicketDetailsCompletedWorkView
{
    public WorkTicketDetailsCompletedWorkView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is null)
        {
            return;
        }

        // WhenAnyValue emits the current Model first and then each change. The results are moved
        // to the main thread because UpdateUi creates controls.
        ViewModel.WhenAnyValue(vm => vm.Model)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);
    }

    private void UpdateUi(BaseCompletedWorkModel? model)
    {
        // A null model returns before the clear, so the previous rows stay on screen.
        if (ViewModel is null || model is null)
        {
            return;
        }

        // Clearing first keeps rows from being duplicated when the Model is replaced.
        CompletedWorkContainer.Children.Clear();

        foreach (TaskModel task in model.CompletedTasks)
        {
            WorkflowListItemLayout taskControl = new(task, true);
            // Completed rows always open task details; Point.Zero passes no screen position.
            taskControl.Click += delegate { ViewModel.TaskDetailsCommand.InvokeCommand((task, Microsoft.Maui.Graphics.Point.Zero)); };
            CompletedWorkContainer.Children.Add(taskControl);
        }
    }
}
