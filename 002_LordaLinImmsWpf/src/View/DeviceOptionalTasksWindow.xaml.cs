/*
 * Shows the view model's optional task templates in a modal window and lets the user pick one and
 * create a task from it. On each view model change, the templates are mirrored into a local
 * collection on the main thread, and that collection becomes the list's source. The create button
 * is bound to CreateTaskCommand. A selection is passed to the view model, and the list's selection
 * is cleared again if the view model does not report the template as selected. In that way the
 * list only ever shows a choice the view model accepted.
 */
using OptionalTaskTemplateModel = LordaLin.Imms.Models.WorkflowListModel.OptionalTaskTemplateModel;

namespace LordaLin.Imms.Wpf.View
{
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;
    using Models;
    using LordaLin.Imms.Utilities;
    using LordaLin.Imms.Wpf.Utilities;
    using LordaLin.Imms.Wpf.View.Utilities;
    using ReactiveUI;
    using Telerik.Windows.Controls;
    using ViewModels;
    using Utilities;
    using DynamicData.Binding;

    [WindowPresentation(
        WindowId = "DeviceOptionalTasksWindow",
        Modal = true)]
    public sealed partial class DeviceOptionalTasksWindow : WindowView<DeviceOptionalTasksViewModel>
    {
        private readonly IObservableCollection<OptionalTaskTemplateModel> optionalTasks =
            new ObservableCollectionExtended<OptionalTaskTemplateModel>();

        public DeviceOptionalTasksWindow()
        {
            InitializeComponent();
        }

        protected override void OnViewModelChanged(CompositeDisposable disposables)
        {
            base.OnViewModelChanged(disposables);

            var vm = ViewModel;
            if (vm != null)
            {
                vm.OptionalTasks.BindOnMainThread(optionalTasks, disposables);
                this.BindCommand(vm, it => it.CreateTaskCommand, v => v.CreateTaskButton)
                    .DisposeWith(disposables);
            }

            OptionalTasks.ItemsSource = optionalTasks;
        }

        private void OptionalTasksOnSelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            if (ViewModel == null) return;

            // Only the first newly added template counts, and a change that only removes items
            // leaves added as null and does nothing.
            var added = e.AddedItems
                .OfType<OptionalTaskTemplateModel>()
                .FirstOrDefault();

            if (added != null)
            {
                ViewModel.SelectOptionalTask(added);

                // Clearing SelectedItem raises SelectionChanged again with no added items, so that
                // second call finds nothing and does not recurse.
                if (!ViewModel.IsOptionalTaskSelected(added))
                {
                    ((RadListBox)sender).SelectedItem = null;
                }
            }
        }
    }
}
