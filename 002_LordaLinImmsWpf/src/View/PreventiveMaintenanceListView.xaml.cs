/*
 * Wires a list view's code-behind to its view model each time the view model changes. The summary
 * text block follows the view model's SummaryBarModel: it is shown with that model's summary text,
 * or collapsed when the model is null. The filter, sort and favorites buttons on Layout are each
 * bound to a matching view model command. Every subscription and binding is added to the
 * disposables passed in, so all of them end together when the view model is replaced.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using LordaLin.Imms.Models;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.ViewModels;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View
{
	[ContentPresentation(ContentId = "NavigationView.NavCenterView", Tag = "CenterFrame")]
	public partial class PreventiveMaintenanceListView : UserControlView<PreventiveMaintenanceListViewModel>
	{
		public PreventiveMaintenanceListView()
		{
			InitializeComponent();
		}

		/// <inheritdoc/>
		protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables)
		{
			base.OnViewModelChanged(disposables);

			// This subscription uses the null-conditional operator, so with no view model nothing
			// is subscribed and the early return below only skips the rest. ObserveOn moves each
			// change to the UI thread before UpdateSummaryBar touches the text block.
			ViewModel?.WhenAnyValue(vm => vm.SummaryBarModel)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(UpdateSummaryBar)
				.DisposeWith(disposables);

			if (ViewModel is null)
			{
				return;
			}

			// Layout is handed the view model and the same disposables that the command bindings
			// below use.
			this.Layout.Configure(ViewModel, disposables);

			// Each BindCommand runs the command when its button is pressed and enables or disables
			// the button as the command's CanExecute changes.
			this.BindCommand(
				ViewModel,
				vm => vm.ShowGroupingPickerCommand,
				v => v.Layout.GroupingFilterButton)
				.DisposeWith(disposables);

			this.BindCommand(
				ViewModel,
				vm => vm.ShowContractPickerCommand,
				v => v.Layout.ContractFilterButton)
				.DisposeWith(disposables);

			this.BindCommand(
				ViewModel,
				vm => vm.ShowStatePickerCommand,
				v => v.Layout.StateFilterButton)
				.DisposeWith(disposables);

			this.BindCommand(
				ViewModel,
				vm => vm.ShowSymptomPickerCommand,
				v => v.Layout.SymptomFilterButton)
				.DisposeWith(disposables);

			this.BindCommand(
				ViewModel,
				vm => vm.ShowAssigneePickerCommand,
				v => v.Layout.AssigneeFilterButton)
				.DisposeWith(disposables);

			this.BindCommand(
				ViewModel,
				vm => vm.ShowPriorityPickerCommand,
				v => v.Layout.PriorityFilterButton)
				.DisposeWith(disposables);

			this.BindCommand(
				ViewModel,
				vm => vm.ShowLocationPickerCommand,
				v => v.Layout.LocationFilterButton)
				.DisposeWith(disposables);

			this.BindCommand(
				ViewModel,
				vm => vm.ShowCreatedPickerCommand,
				v => v.Layout.CreatedFilterButton)
				.DisposeWith(disposables);

			this.BindCommand(
				ViewModel,
				vm => vm.ShowUpdatedOnPickerCommand,
				v => v.Layout.UpdatedOnFilterButton)
				.DisposeWith(disposables);

			this.BindCommand(
				ViewModel,
				vm => vm.ShowDueDatePickerCommand,
				v => v.Layout.DueDateFilterButton)
				.DisposeWith(disposables);

			this.BindCommand(
				ViewModel,
				vm => vm.ShowSystemPickerCommand,
				v => v.Layout.SystemFilterButton)
				.DisposeWith(disposables);

			this.BindCommand(
				ViewModel,
				vm => vm.ShowSortPickerCommand,
				v => v.Layout.SortButton)
				.DisposeWith(disposables);

			this.BindCommand(
				ViewModel,
				vm => vm.ToggleAddToFavoritesCommand,
				v => v.Layout.AddToFavoritesButton)
				.DisposeWith(disposables);
		}

		private void UpdateSummaryBar(EntityListSummaryBarModel summaryBarModel)
		{
			// A null model collapses the text block. Its previous text is kept but cannot be seen.
			this.Layout.SummaryBarTextBlock.Visibility = summaryBarModel != null ? Visibility.Visible : Visibility.Collapsed;

			if (summaryBarModel != null)
			{
				this.Layout.SummaryBarTextBlock.Text = summaryBarModel.GetSummaryText();
			}
		}
	}
}
