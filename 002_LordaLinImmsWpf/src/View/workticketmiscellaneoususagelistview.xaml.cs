/*
 * Lists a work ticket's miscellaneous expense entries by mirroring the view model's current
 * Model.Models source into a local collection bound to the list. Items are matched by
 * ResourceUsageId for selection. Each change of Model drops the previous binding and clears the
 * list before binding the new source. Selections go to UpdateResourceUsageCommand.
 */
using DynamicData;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using Microsoft.Extensions.Hosting;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Input.Touch;

namespace LordaLin.Imms.Wpf.View
{
	/// <summary>LordaLin.Imms.Wpf.View.WorkTicketMiscellaneousUsageListView</summary>
	public partial class WorkTicketMiscellaneousUsageListView
		: UserControlView<global::LordaLin.Imms.ViewModels.WorkTicketMiscellaneousUsageListViewModel>
	{
		private readonly global::LordaLin.Imms.Wpf.Utilities.RadListBoxSelectionHandler<ResourceUsageModel> selectionHandler;
		private readonly global::DynamicData.Binding.IObservableCollection<ResourceUsageModel> models = new global::DynamicData.Binding.ObservableCollectionExtended<ResourceUsageModel>();

		public WorkTicketMiscellaneousUsageListView()
		{
			InitializeComponent();

			// Equality uses ResourceUsageId only, so a refreshed instance with the same id still
			// matches the current selection; two nulls compare equal.
			selectionHandler = new(MiscellaneousUsageList, (x, y) => x?.ResourceUsageId == y?.ResourceUsageId, true);
			// Turns off touch swipe scrolling on the list.
			TouchManager.SetScrollViewerSwipeMode(MiscellaneousUsageList, ScrollViewerSwipeMode.None);
		}

		protected override void OnViewModelChanged(CompositeDisposable disposables)
		{
			base.OnViewModelChanged(disposables);

			SectionHeader.SetHeader(AppResources.MiscellaneousExpenses);
			// The header, action text and ItemsSource are assigned before the null check, so the
			// view is labelled even without a view model.
			AddActionView.ActionCommand = ViewModel?.AddNewResourceUsageCommand;
			AddActionView.ActionText = AppResources.AddMiscellaneousExpense;
			MiscellaneousUsageList.ItemsSource = models;

			if (ViewModel is null)
				return;

			// whenever the model updates, update the UI
			SerialDisposable modelBinding = new SerialDisposable().DisposeWith(disposables);
			// The SerialDisposable keeps at most one live source binding, and it is released with
			// disposables when the view model changes. Null models are ignored, so the previous
			// entries stay visible. Disposing first and then clearing keeps stale items out.
			// Change batches larger than 25 raise a single reset.
			ViewModel
				.WhenAnyValue(vm => vm.Model)
				.Where(model => model != null)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(model =>
				{
					// stop updating UI for the old model
					modelBinding.Disposable = Disposable.Empty;

					// remove all models before updating.
					models.Clear();

					// start updating UI for the new model
					modelBinding.Disposable = model.Models
						.Connect()
						.ObserveOn(RxApp.MainThreadScheduler)
						.Bind(models, resetThreshold: 25)
						.Subscribe();
				})
				.DisposeWith(disposables);

			// when selection changes, notify the view model
			selectionHandler.SelectionChanged = model => ViewModel?.UpdateResourceUsageCommand.InvokeCommand(model);
		}
	}
}
