/*
 * Shows a work ticket's material usage entries by copying the current view model's Model.Models
 * source into a local observable collection that the list displays. The constructor sets up a
 * selection handler that matches items by ResourceUsageId. OnViewModelChanged sets the header and
 * the add action, then rebinds the list each time Model changes. It also passes each selection to
 * UpdateResourceUsageCommand.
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
	/// <summary>LordaLin.Imms.Wpf.View.WorkTicketMaterialUsageListView</summary>
	public partial class WorkTicketMaterialUsageListView
		: UserControlView<global::LordaLin.Imms.ViewModels.WorkTicketMaterialUsageListViewModel>
	{
		private readonly global::LordaLin.Imms.Wpf.Utilities.RadListBoxSelectionHandler<ResourceUsageModel> selectionHandler;
		private readonly global::DynamicData.Binding.IObservableCollection<ResourceUsageModel> models = new global::DynamicData.Binding.ObservableCollectionExtended<ResourceUsageModel>();

		public WorkTicketMaterialUsageListView()
		{
			InitializeComponent();

			// Two items count as the same when their ResourceUsageId values match; the ?.
			// operators make two null items equal rather than throwing.
			selectionHandler = new(MaterialUsageList, (x, y) => x?.ResourceUsageId == y?.ResourceUsageId, true);
			// Turns off touch swipe scrolling on the list.
			TouchManager.SetScrollViewerSwipeMode(MaterialUsageList, ScrollViewerSwipeMode.None);
		}

		protected override void OnViewModelChanged(CompositeDisposable disposables)
		{
			base.OnViewModelChanged(disposables);

			SectionHeader.SetHeader(AppResources.MaterialUsage);
			// These are set before the null check, so the add action is labelled even with no view
			// model; it then has a null command.
			AddActionView.ActionCommand = ViewModel?.AddNewResourceUsageCommand;
			AddActionView.ActionText = AppResources.AddMaterialUsage;
			// The same collection is always the source, so a model switch changes only its
			// contents.
			MaterialUsageList.ItemsSource = models;

			if (ViewModel is null)
				return;

			// whenever the model updates, update the UI
			SerialDisposable modelBinding = new SerialDisposable().DisposeWith(disposables);
			// Null models are filtered out, so clearing Model leaves the last list shown. The old
			// binding is disposed before Clear so the old source cannot add items after the clear.
			// Batches over 25 changes are sent as one reset.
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
