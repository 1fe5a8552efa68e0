using System.Reactive.Disposables;
using System.Reactive.Linq;
using Telerik.Windows.Controls;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using System.Windows;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for CaseDetailsPendingWorkView.xaml
/// </summary>
public sealed partial class CaseDetailsPendingWorkView : UserControlView<CaseDetailsPendingWorkViewModel>
{
	public CaseDetailsPendingWorkView()
	{
		InitializeComponent();
	}

	protected override void OnViewModelChanged(CompositeDisposable disposables)
	{
		base.OnViewModelChanged(disposables);

		if (ViewModel is not { } viewModel)
		{
			return;
		}

		// Each non-null model rebuilds both the task list and the action buttons on the UI thread.
		viewModel
			.WhenAnyValue(it => it.Model)
			.Where(it => it is not null)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(UpdateUi)
			.DisposeWith(disposables);

		// The optional tasks open with no button location, as when they are opened from code.
		this.BindCommand(viewModel, vm => vm.ShowWorkflowCommand, v => v.WorkflowButton)
			.DisposeWith(disposables);
		this.BindCommand(viewModel, vm => vm.ShowOptionalTasksCommand, v => v.OptionalTasksButton, Observable.Return(Microsoft.Maui.Graphics.Point.Zero))
			.DisposeWith(disposables);
	}

	private void UpdateUi(Models.EntityPendingWorkModel model)
	{
		if (ViewModel is null)
		{
			return;
		}

		WorkflowButton.Content = model.WorkflowText;
		WorkflowButton.Visibility = model.IsWorkflowVisible ? Visibility.Visible : Visibility.Collapsed;
		OptionalTasksButton.Visibility = model.AreOptionalTasksVisible ? Visibility.Visible : Visibility.Collapsed;

		// Clearing first keeps repeated model updates from stacking duplicate items.
		PendingWorkContainer.Children.Clear();

		foreach (var task in model.Tasks)
		{
			var item = new WorkflowListItemLayout(task, model.CanCreateUpdate);

			// Items only get a click handler when updates may be created; otherwise they are shown
			// but do nothing when clicked. The point is the default one, of the core's (Maui) Point
			// type that the command takes.
			if (model.CanCreateUpdate)
			{
				item.Click += (_, _) =>
					ViewModel?.ShowTaskCommand.InvokeCommand((task.Id, Microsoft.Maui.Graphics.Point.Zero));
			}

			PendingWorkContainer.Children.Add(item);
		}

		ActionsContainer.Children.Clear();

		foreach (var transition in model.Transitions)
		{
			var button = new RadButton
			{
				Content = transition.Name.Capitalize(),
				Style = (Style)ActionsContainer.FindResource("ActionButtonStyle"),
			};

			// Each transition opens the update form with its own id, while the plain update button
			// passes null to open the form without a transition.
			button.Click += (_, _) =>
				ViewModel?.ShowCreateUpdateFormCommand.InvokeCommand(transition.Id);

			ActionsContainer.Children.Add(button);
		}

		if (model.IsUpdateButtonVisible)
		{
			var button = new RadButton
			{
				Content = AppResources.Update.Capitalize(),
				Style = (Style)ActionsContainer.FindResource("ActionButtonStyle"),
			};

			button.Click += (_, _) =>
				ViewModel?.ShowCreateUpdateFormCommand.InvokeCommand(null);

			ActionsContainer.Children.Add(button);
		}
	}
}
