/*
 * Shows the device's next due maintenance task as a clickable workflow item, followed by a link to
 * all maintenance tasks when the view model reports more due tasks. Every model change, null
 * included, reaches UpdateUi on the UI thread. A null model leaves the previous content in place,
 * while a model without a task clears the container and shows nothing. Clicking the item sends the
 * task to ShowTaskDetailsCommand.
 */
using LordaLin.Imms.Wpf.View.Layouts;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for <see cref="DeviceDetailsNextDueMaintenanceTaskView"/>
/// </summary>
public partial class DeviceDetailsNextDueMaintenanceTaskView : UserControlView<DeviceDetailsNextDueMaintenanceTaskViewModel>
{
    public DeviceDetailsNextDueMaintenanceTaskView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is { } viewModel)
        {
            viewModel
                .WhenAnyValue(vm => vm.Model)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(UpdateUi)
                .DisposeWith(disposables);
        }

        SectionHeader.SetHeader(DeviceDetailsNextDueMaintenanceTaskViewModel.SectionHeader);
    }

    private void UpdateUi(DeviceNextDueMaintenanceTaskModel? model)
    {
        if (ViewModel == null || model == null)
        {
            return;
        }

        // The container is rebuilt from scratch on each update, so items from earlier models do
        // not pile up.
        MaintenanceTasksContainer.Children.Clear();

        if (model.TaskModel is { } taskModel)
        {
            var onClick = new WorkflowListItemLayout(taskModel, true);

            // The handler reads TaskModel from the captured model when it is clicked, not when it
            // is created.
            onClick.Click += (_, _) => ViewModel.ShowTaskDetailsCommand.InvokeCommand(model.TaskModel);

            MaintenanceTasksContainer.Children.Add(onClick);

            // HasMoreDuePmTasks is not observed; it is read only here, so a change to it alone
            // does not add or remove the link.
            if (ViewModel.HasMoreDuePmTasks)
            {
                MaintenanceTasksContainer.Children.Add(new DetailsShowMoreEntryLayout
                {
                    EntryName = AppResources.AllMaintenanceTasks,
                    ClickCommand = ViewModel.ShowTaskListCommand
                });
            }
        }
    }
}
