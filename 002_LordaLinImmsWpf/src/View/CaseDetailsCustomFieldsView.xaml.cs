/*
 * Shows a case's custom field values. Each time the view model's Model becomes non-null, the
 * values are handed to CustomFieldsContainer.AddCustomFieldValues on the UI thread. A save action
 * is included only when the view model allows updates. The subscription is bound to the
 * disposables of the current view model.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Extensions;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for CaseDetailsCustomFieldsView.xaml
/// </summary>
public sealed partial class CaseDetailsCustomFieldsView : UserControlView<CaseDetailsCustomFieldsViewModel>
{
	public CaseDetailsCustomFieldsView()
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

		viewModel
			.WhenAnyValue(it => it.Model)
			.Where(it => it is not null)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(model =>
			{
				UpdateUi(model, disposables);
			})
			.DisposeWith(disposables);
	}

	private void UpdateUi(Models.EntityCustomFieldsModel model, CompositeDisposable disposables)
	{
		if (ViewModel is null)
		{
			return;
		}

		// When CanUpdate is false, the save callback passed here is null. The same disposables
		// from OnViewModelChanged are passed along with it.
		CustomFieldsContainer.AddCustomFieldValues(
			model.EntityDetails,
			ViewModel.CustomFieldFileManager,
			model,
			ViewModel.CanUpdate ? () => Save(model) : null,
			disposables
		);
	}

	private void Save(Models.EntityCustomFieldsModel model)
	{
		if (ViewModel is not { } viewModel)
		{
			return;
		}

		viewModel.SaveCommand.InvokeCommand(model);
	}
}
