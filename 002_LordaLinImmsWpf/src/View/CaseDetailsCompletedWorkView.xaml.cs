/*
 * Rebuilds the completed-task list whenever the view model's Model changes, starting with its
 * current value at subscription. On the main thread, the container is cleared and one workflow
 * item is added per completed task. Clicking an item runs the task-details command with that task
 * and an empty point.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class CaseDetailsCompletedWorkView : UserControlView<CaseDetailsCompletedWorkViewModel>
{
    public CaseDetailsCompletedWorkView()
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

        ViewModel.WhenAnyValue(vm => vm.Model)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);
    }

    void UpdateUi(BaseCompletedWorkModel? model)
    {
        if (ViewModel is null || model is null)
        {
            return;
        }

        CompletedWorkContainer.Children.Clear();

        foreach (var task in model.CompletedTasks)
        {
            var item = new WorkflowListItemLayout(task, true);
            // foreach gives each iteration its own task variable, so every item's click sends its
            // own task.
            item.Click += delegate { ViewModel.TaskDetailsCommand.InvokeCommand((task, System.Drawing.Point.Empty)); };

            CompletedWorkContainer.Children.Add(item);
        }
    }
}
