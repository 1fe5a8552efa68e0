/*
 * Shows the bulk actions for a set of selected devices: a button listing them, a custom-field
 * update entry, and task template and transition sections. The two sections are rebuilt whenever a
 * non-null model arrives. Each entry's click sends its template id or transition name to the
 * matching view-model command, and a section with no entries is collapsed.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "BulkActionWindow.BulkActionContent")]
public sealed partial class DeviceBulkActionListView : UserControlView<DeviceBulkActionListViewModel>
{
	public DeviceBulkActionListView()
	{
		this.InitializeComponent();
	}

	/// <summary>
	/// With no view model, nothing is bound or subscribed; otherwise every subscription is disposed
	/// through disposables.
	/// </summary>
	protected override void OnViewModelChanged(CompositeDisposable disposables)
	{
		base.OnViewModelChanged(disposables);
		if (ViewModel == null)
		{
			return;
		}
		ViewModel.WhenAnyValue(vm => vm.Model)
			.Where(model => model != null)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				this.UpdateUi();
			})
			.DisposeWith(disposables);

		// The devices the bulk action covers (BulkActionEntityWindow).
		this.BindCommand(ViewModel, vm => vm.ShowEntitiesCommand, v => v.ShowEntitiesButton)
			.DisposeWith(disposables);
		// The same device summary string labels both the entities button and the custom-field
		// update entry.
		this.OneWayBind(ViewModel, vm => vm.Model.EntityModelsString, v => v.ShowEntitiesButton.Content)
			.DisposeWith(disposables);

		// The custom-field bulk update of the selected devices, beside the task templates and
		// milestones.
		this.UpdateActionLayout.EntryName = AppResources.CustomFields;
		this.UpdateActionLayout.ClickCommand = ViewModel.PerformUpdateCommand;
		this.OneWayBind(ViewModel, vm => vm.Model.EntityModelsString, v => v.UpdateActionLayout.EntryValue)
			.DisposeWith(disposables);
	}

	/// <summary>
	/// Each section's container is emptied before it is refilled, so repeated model changes don't
	/// duplicate entries. Inactive entries take the disabled brush through a resource reference but
	/// still get a click handler.
	/// </summary>
	private void UpdateUi()
	{
		if (ViewModel == null)
		{
			return;
		}
		var hasTaskTemplateModels = ViewModel.Model.TaskTemplateModels.Any();
		this.TasksSection.Visibility = hasTaskTemplateModels ? Visibility.Visible : Visibility.Collapsed;
		this.TasksContainer.Children.RemoveAll();
		foreach (var taskModel in ViewModel.Model.TaskTemplateModels)
		{
			var taskActionLayout = new BulkActionLayout
			{
				EntryName = taskModel.Name,
				EntryValue = taskModel.ItemCount.ToString(),
				FormType = taskModel.FormType
			};
			taskActionLayout.SetResourceReference(BulkActionLayout.ColorProperty, taskModel.IsActive ? "LabelPrimary" : "DisabledContentBrush");
			taskActionLayout.Click += (_, _) =>
			{
				// Task template entries identify themselves to the command by the template's Id.
				ViewModel.PerformTaskTemplateCommand.InvokeCommand(taskModel.Id);
			};
			this.TasksContainer.Children.Add(taskActionLayout);
		}

		var hasTransitionModels = ViewModel.Model.TransitionModels.Any();
		this.MilestonesSection.Visibility = hasTransitionModels ? Visibility.Visible : Visibility.Collapsed;
		this.MilestonesContainer.Children.RemoveAll();
		foreach (var transitionModel in ViewModel.Model.TransitionModels)
		{
			var transitionActionLayout = new BulkActionLayout
			{
				EntryName = transitionModel.Name,
				EntryValue = transitionModel.ItemCount.ToString(),
			};
			transitionActionLayout.SetResourceReference(BulkActionLayout.ColorProperty, transitionModel.IsActive ? "LabelPrimary" : "DisabledContentBrush");
			transitionActionLayout.Click += (_, _) =>
			{
				// Transition entries are identified to the command by their Name, not by an id.
				ViewModel.PerformTransitionCommand.InvokeCommand(transitionModel.Name);
			};
			this.MilestonesContainer.Children.Add(transitionActionLayout);
		}
	}
}
