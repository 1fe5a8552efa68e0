/*
 * Shows a location's custom field values and lets them be saved. Whenever the view model's Model
 * becomes non-null, the values are rendered into CustomFieldsContainer on the main thread, and the
 * container gets the same disposables as this view model's subscriptions. A save callback goes to
 * the container only if CanUpdate is true; it forwards the model to SaveCommand.
 */
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows.Controls;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Extensions;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for LocationDetailsCustomFieldsView.xaml
/// </summary>
public partial class LocationDetailsCustomFieldsView
{
	public LocationDetailsCustomFieldsView()
	{
		InitializeComponent();
	}

	protected override void OnViewModelChanged(CompositeDisposable disposables)
	{
		base.OnViewModelChanged(disposables);

		var viewModel = ViewModel;
		if (viewModel is null)
		{
			return;
		}

		viewModel.WhenAnyValue(vm => vm.Model)
			.Where(model => model is not null)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(model =>
			{
				UpdateUi(model!, disposables);
			})
			.DisposeWith(disposables);
	}

	private void UpdateUi(EntityCustomFieldsModel model, CompositeDisposable disposables)
	{
		if (ViewModel is null)
		{
			return;
		}

		// CanUpdate is read once for each model, so changing it later does not add or remove the
		// save callback until a new Model arrives.
		this.CustomFieldsContainer
			.AddCustomFieldValues(model.EntityDetails, ViewModel.CustomFieldFileManager, model, ViewModel.CanUpdate ? () => this.Save(model) : null, disposables);
	}

	private void Save(EntityCustomFieldsModel model)
	{
		var viewModel = this.ViewModel;
		if (viewModel is null)
		{
			return;
		}

		viewModel.SaveCommand.InvokeCommand(model);
	}
}
