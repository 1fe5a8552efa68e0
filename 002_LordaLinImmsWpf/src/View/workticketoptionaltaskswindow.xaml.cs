/*
 * Modal window that lists optional task templates from the view model and binds the create button
 * to CreateTaskCommand. Selection is matched by template Id. Each list pick is sent to the view
 * model, which decides whether the task is selected. If the view model reports the task as not
 * selected, the list selection is cleared, so the highlight follows the view model.
 */
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using Microsoft.Extensions.Hosting;
using ReactiveUI;
using System.Reactive.Disposables;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ScheduleView;
using static LordaLin.Imms.Models.WorkflowListModel;

namespace LordaLin.Imms.Wpf.View
{
	/// <summary>LordaLin.Imms.Wpf.View.WorkTicketOptionalTasksWindow</summary>
	[WindowPresentation(WindowId = "WorkTicketOptionalTasksWindow", Modal = true)]
	public sealed partial class WorkTicketOptionalTasksWindow
		: WindowView<WorkTicketOptionalTasksViewModel>
	{
		private readonly RadListBoxSelectionHandler<OptionalTaskTemplateModel> selectionHandler;
		private readonly IObservableCollection<OptionalTaskTemplateModel> optionalTasks = new ObservableCollectionExtended<OptionalTaskTemplateModel>();

		public WorkTicketOptionalTasksWindow()
		{
			InitializeComponent();

			// Templates are matched by Id, so the list keeps its selection across item instances
			// with the same Id.
			selectionHandler = new RadListBoxSelectionHandler<OptionalTaskTemplateModel>(OptionalTasks, (x, y) => x?.Id == y?.Id, false);
		}

		protected override void OnViewModelChanged(CompositeDisposable disposables)
		{
			base.OnViewModelChanged(disposables);

			if (ViewModel is not null)
			{
				// The template list and the button binding are both added to disposables, so they
				// end when the view model changes.
				ViewModel.OptionalTasks.BindOnMainThread(optionalTasks, disposables);
				this.BindCommand(ViewModel, vm => vm.CreateTaskCommand, v => v.CreateTaskButton)
					.DisposeWith(disposables);
			}
			// Assigned even when ViewModel is null, so the list is still bound, but it stays
			// empty.
			OptionalTasks.ItemsSource = optionalTasks;

			// when selection changes, notify the view model
			selectionHandler.SelectionChanged = model =>
			{
				// SelectOptionalTask must run before IsOptionalTaskSelected is read. With no view
				// model the check falls back to false, so the pick is cleared.
				ViewModel?.SelectOptionalTask(model);
				
				// unselect the item if the optional task isn't selected
				if (!(ViewModel?.IsOptionalTaskSelected(model) ?? false))
					OptionalTasks.SelectedItem = null;
			};
		}
	}
}
