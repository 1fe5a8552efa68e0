/*
 * Modal window that lists optional task templates for the user to choose from before creating a
 * task. The view model's optional tasks are mirrored into a local collection shown by the list,
 * and the create button is bound to CreateTaskCommand. Each selection is passed to the view model,
 * which decides whether the item stays selected.
 */
namespace LordaLin.Imms.Wpf.View
{
    using System.Reactive.Disposables;
    using LordaLin.Imms.Models;
    using LordaLin.Imms.Utilities;
    using LordaLin.Imms.ViewModels;
    using LordaLin.Imms.Wpf.Utilities;
    using Telerik.Windows.Controls;

    [WindowPresentation(WindowId = "CaseOptionalTasksWindow", Modal = true)]
    public sealed partial class CaseOptionalTasksWindow : WindowView<CaseOptionalTasksViewModel>
    {
        private readonly DynamicData.Binding.IObservableCollection<WorkflowListModel.OptionalTaskTemplateModel> optionalTasks = new DynamicData.Binding.ObservableCollectionExtended<WorkflowListModel.OptionalTaskTemplateModel>();
        private readonly RadListBoxSelectionHandler<WorkflowListModel.OptionalTaskTemplateModel> selectionHandler;

        public CaseOptionalTasksWindow()
        {
            this.InitializeComponent();

            // Templates are matched by Id rather than by instance.
            this.selectionHandler = new (
                this.OptionalTasks,
                equals: static (x, y) => x?.Id == y?.Id,
                allowSameSelection: false);
        }

        protected override void OnViewModelChanged(CompositeDisposable disposables)
        {
            base.OnViewModelChanged(disposables);

            // The binding's lifetime is tied to disposables, so it ends when the view model
            // changes.
            this.ViewModel?.OptionalTasks.BindOnMainThread(this.optionalTasks, disposables);
            if (this.ViewModel is { } viewModel)
            {
                this.BindCommand(viewModel, vm => vm.CreateTaskCommand, v => v.CreateTaskButton)
                    .DisposeWith(disposables);
            }

            this.OptionalTasks.ItemsSource = this.optionalTasks;
            this.selectionHandler.SelectionChanged = model =>
            {
                this.ViewModel?.SelectOptionalTask(model);
                // If the view model does not confirm the item as selected, or there is no view
                // model, the list selection is cleared so the list never shows a choice the view
                // model rejected.
                if (this.ViewModel?.IsOptionalTaskSelected(model) != true)
                {
                    this.OptionalTasks.SelectedItem = null;
                }
            };
        }
    }
}
