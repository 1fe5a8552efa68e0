/*
 * Shows the view model's maintenance tasks in a list box and opens a task's details when one is
 * picked. When a view model arrives, its Tasks change stream is moved to the UI thread, each model
 * is wrapped in a TaskListItem, and the result is bound into a collection owned by this view that
 * serves as the list box's items source. The subscription is disposed with the supplied
 * disposables. The selection handler is built once in the constructor, and each view model change
 * points it at OnTaskSelected, which passes the task id to ShowTaskDetailsCommand.
 */
namespace LordaLin.Imms.Wpf.View
{
    using System;
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;
    using DynamicData;
    using DynamicData.Binding;
    using Models;
    using LordaLin.Imms.Wpf.Utilities;
    using LordaLin.Imms.Wpf.View.Utilities;
    using ReactiveUI;
    using Telerik.Windows.Controls;
    using ViewModels;
    using Utilities;
    using LordaLin.Imms.Utilities;
    using System.Reactive.Linq;

    [ContentPresentation(
        ContentId = "NavigationView.NavRightView",
        Tag = "RightFrame")]
    public partial class DeviceMaintenanceTaskListView : UserControlView<DeviceMaintenanceTaskListViewModel>
    {
        private readonly IObservableCollection<TaskListItem> taskListItems = new ObservableCollectionExtended<TaskListItem>();
        private readonly RadListBoxSelectionHandler<TaskListItem> selectionHandler;

        public DeviceMaintenanceTaskListView()
        {
            InitializeComponent();

            // Items are matched by their model's TaskId rather than by reference. Through the
            // null-conditional chain, two null items, or two items with null models, compare as
            // equal.
            selectionHandler = new RadListBoxSelectionHandler<TaskListItem>(
                TaskListBox,
                (x, y) => x?.Model?.TaskId == y?.Model?.TaskId,
                false
            );
        }

        protected override void OnViewModelChanged(CompositeDisposable disposables)
        {
            base.OnViewModelChanged(disposables);

            var vm = ViewModel;
            if (vm != null)
            {
                // ObserveOn comes before Transform and Bind, so the wrapping and every change to
                // the bound collection happen on the UI thread. With a threshold of 25, a batch of
                // more than 25 changes resets the collection instead of applying each change one
                // by one.
                vm.Tasks
                    .Connect()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Transform(it => new TaskListItem(it, false), false)
                    .Bind(taskListItems, 25)
                    .Subscribe()
                    .DisposeWith(disposables);
            }

            TaskListBox.ItemsSource = taskListItems;
            // The callback is reassigned on every view model change, including when the view model
            // is null; OnTaskSelected then returns early.
            selectionHandler.SelectionChanged = OnTaskSelected;
        }

        private void OnTaskSelected(TaskListItem taskListItem)
        {
            var vm = ViewModel;
            if (vm == null) return;

            // Sends only the task id of the selected item to the current view model's details
            // command.
            vm.ShowTaskDetailsCommand.InvokeCommand(taskListItem.Model.TaskId);
        }
    }
}
