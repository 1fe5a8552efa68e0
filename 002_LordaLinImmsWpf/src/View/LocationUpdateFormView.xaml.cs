/*
 * Binds the location edit form to its view model. The banner text is set once. The custom field
 * editors are rebuilt each time Model becomes non-null. The error list is refreshed when
 * ErrorMessages changes. Done and Cancel run the save and close commands, and the description is
 * bound both ways to the model. Change monitoring on the model starts only after all of these
 * bindings are set up.
 */
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Extensions;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for LocationUpdateFormView.xaml
/// </summary>
[ContentPresentation(ContentId = "LocationUpdateWindow.LocationUpdateContent")]
public partial class LocationUpdateFormView
{
	public LocationUpdateFormView()
	{
		InitializeComponent();
	}

	protected override void OnViewModelChanged(CompositeDisposable disposables)
	{
		base.OnViewModelChanged(disposables);

		if (ViewModel is null)
		{
			return;
		}

		this.BannerLayout.Text = this.ViewModel.RestrictedFieldsText;
		
		this.ViewModel
			.WhenAnyValue(vm => vm.Model)
			.Where(model => model is not null)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				this.UpdateUi(disposables);
			})
			.DisposeWith(disposables);

		this.ViewModel
			.WhenAnyValue(vm => vm.Model.ErrorMessages)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				UpdateErrorMessages();
			})
			.DisposeWith(disposables);

		this
			.BindCommand(this.ViewModel, vm => vm.SaveCommand, v => v.DoneButton, null)
			.DisposeWith(disposables);

		this
			.BindCommand(this.ViewModel, vm => vm.CloseCommand, v => v.CancelButton, null)
			.DisposeWith(disposables);

		// The description is typed into the model, which saves it.
		this
			.Bind(this.ViewModel, vm => vm.Model.Description, v => v.DescriptionContainer.EntryValue)
			.DisposeWith(disposables);

		// This runs after the bindings, so anything their setup writes into the model happens
		// before monitoring begins.
		this.ViewModel.Model.StartChangeMonitoring();
	}

	private void UpdateUi(CompositeDisposable disposables)
	{
		if (this.ViewModel is null)
		{
			return;
		}

		// The container is collapsed when the model has no custom field groups, but the fields are
		// still added below.
		this.CustomFieldsContainer.Visibility = this.ViewModel.Model.CustomFieldsModel.Groups.Any() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

		// The callback runs this method again, so the container is rebuilt from the current model
		// with the same disposables whenever it asks.
		this
			.CustomFieldsContainer
			.AddCustomFields(this.ViewModel.Model.EntityDetails, this.ViewModel.CustomFieldFileManager, this.ViewModel.AutoCompleteProvider, this.ViewModel.Model.CustomFieldsModel, () => this.UpdateUi(disposables), disposables);
	}

	private void UpdateErrorMessages()
	{
		if (this.ViewModel is null)
		{
			return;
		}

		this.ErrorContainer?.Refresh(this.ViewModel.Model.ErrorMessages);

		// It scrolls only when there is at least one error, so clearing the errors leaves the
		// scroll position unchanged.
		if (this.ViewModel.Model.ErrorMessages.Any())
		{
			this.ScrollView.ScrollToBottom();
		}
	}
}
