/*
 * Binds the device asset transition form to its view model and rebuilds three custom-field panels:
 * uninstallation, installation and the form's own. When a non-null model arrives, all three panels
 * are rebuilt; after that, each panel is also rebuilt when its own custom-field model changes.
 * Picker entries get their commands, and names, times, dates and comments are bound. The save
 * button follows CanSave, and errors are refreshed, with a scroll to the end when there are any.
 * Every subscription is tied to the disposables passed in, and change monitoring on the model
 * starts only after all bindings are set up.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Extensions;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "DeviceAssetTransitionWindow.DeviceAssetTransitionContent")]
public sealed partial class DeviceAssetTransitionFormView : UserControlView<DeviceAssetTransitionFormViewModel>
{
	public DeviceAssetTransitionFormView()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Runs for each view model the view receives; every subscription and binding below goes into
	/// disposables, so they all end together when that view model is replaced.
	/// </summary>
	protected override void OnViewModelChanged(CompositeDisposable disposables)
	{
		base.OnViewModelChanged(disposables);
		
		// Null models are filtered out, so the full rebuild only runs once a model exists.
		// ObserveOn keeps all panel work on the UI thread.
		ViewModel?.WhenAnyValue(vm => vm.Model)
			.Where(model => model != null)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				UpdateUi(disposables);
			})
			.DisposeWith(disposables);
		// There is no null filter here, because a null uninstallation custom-field model is
		// handled by the shared helper, which just empties the panel.
		ViewModel?.WhenAnyValue(vm => vm.Model.UnInstallModel.CustomFieldsModel)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				UpdateUninstallationCustomFields(disposables);
			})
			.DisposeWith(disposables);
		ViewModel?.WhenAnyValue(vm => vm.Model.InstallModel.CustomFieldsModel)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				UpdateInstallationCustomFields(disposables);
			})
			.DisposeWith(disposables);
		ViewModel?.WhenAnyValue(vm => vm.Model.CustomFieldsModel)
			.Where(model => model != null)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				UpdateCustomFields(disposables);
			})
			.DisposeWith(disposables);
		// The subscription fires on TargetStateReason but shows TargetStateReasonName, which is
		// read at that moment, so the name must already be current when the reason notifies.
		ViewModel?.WhenAnyValue(vm => vm.Model.TargetStateReason)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				this.TransitionFormInformationSectionLayout.StateReasonFormEntryLayout.EntryValue = this.ViewModel?.Model.TargetStateReasonName;
			})
			.DisposeWith(disposables);
		ViewModel?.WhenAnyValue(vm => vm.Model.ErrorMessages)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				UpdateErrorMessages();
			})
			.DisposeWith(disposables);
		ViewModel?.WhenAnyValue(vm => vm.CanSave)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(canSave =>
			{
				this.SaveButton.IsEnabled = canSave;
			})
			.DisposeWith(disposables);
		// The pattern captures a non-null view model once; the converter lambda further down reads
		// its model through this captured reference.
		if (ViewModel is { } viewModel)
		{
			// Each entry opens its picker and shows the name of what was picked.
			UnInstallWarehouseContainer.ClickCommand = viewModel.DisplayUnInstallWarehouseListCommand;
			UnInstallTransitionContainer.ClickCommand = viewModel.DisplayUnInstallAssetTransitionListCommand;
			UnInstallConditionCodeContainer.ClickCommand = viewModel.DisplayUnInstallConditionCodeListCommand;
			InstallAssetContainer.ClickCommand = viewModel.DisplayInstallAssetListCommand;
			InstallTransitionContainer.ClickCommand = viewModel.DisplayInstallAssetTransitionListCommand;
			TransitionFormInformationSectionLayout.StateReasonFormEntryLayout.ClickCommand = viewModel.DisplayTargetStateReasonsListCommand;
			this.OneWayBind(viewModel, vm => vm.Model.UnInstallModel.LocationName, v => v.UnInstallWarehouseContainer.EntryValue).DisposeWith(disposables);
			this.OneWayBind(viewModel, vm => vm.Model.UnInstallModel.TransitionName, v => v.UnInstallTransitionContainer.EntryValue).DisposeWith(disposables);
			this.OneWayBind(viewModel, vm => vm.Model.UnInstallModel.ConditionCodeName, v => v.UnInstallConditionCodeContainer.EntryValue).DisposeWith(disposables);
			this.OneWayBind(viewModel, vm => vm.Model.InstallModel.AssetName, v => v.InstallAssetContainer.EntryValue).DisposeWith(disposables);
			this.OneWayBind(viewModel, vm => vm.Model.InstallModel.TransitionName, v => v.InstallTransitionContainer.EntryValue).DisposeWith(disposables);
			this.BindCommand(viewModel, vm => vm.SaveCommand, v => v.SaveButton).DisposeWith(disposables);

			// The switch starts as the model's uninstall choice and is offered only while the
			// uninstall is optional; the release date only where the target state allows one.
			this.OneWayBind(viewModel, vm => vm.Model.IsUninstallSelected, v => v.UnInstallationSwitchButton.IsChecked, selected => (bool?)selected).DisposeWith(disposables);
			this.OneWayBind(viewModel, vm => vm.Model.IsUninstallOptional, v => v.UnInstallationSwitchButton.Visibility, optional => optional ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
			this.OneWayBind(viewModel, vm => vm.Model.IsExpectedReleaseDateVisible, v => v.ExpectedReleaseDateContainer.Visibility, shown => shown ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
			// These are two-way bindings, so edits to the time and date entries are written back
			// into the uninstall, install and form models.
			this.Bind(viewModel, vm => vm.Model.UnInstallModel.UnInstallTime, v => v.UnInstallTimeContainer.EntryValue).DisposeWith(disposables);
			this.Bind(viewModel, vm => vm.Model.InstallModel.InstallTime, v => v.InstallTimeContainer.EntryValue).DisposeWith(disposables);
			this.Bind(viewModel, vm => vm.Model.ExpectedReleaseDate, v => v.ExpectedReleaseDateContainer.EntryValue).DisposeWith(disposables);
			// The release date's delete clears it; it shows while a date is set that isn't required.
			ExpectedReleaseDateContainer.DeleteCommand = viewModel.DeleteExpectedReleaseDateCommand;
			// The binding only re-evaluates when ExpectedReleaseDate changes; the delete button's
			// visibility then comes from CanDeleteExpectedReleaseDate as it stands at that moment.
			this.OneWayBind(viewModel, vm => vm.Model.ExpectedReleaseDate, v => v.ExpectedReleaseDateContainer.DeleteButtonVisibility, _ => viewModel.Model.CanDeleteExpectedReleaseDate ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
			this.Bind(viewModel, vm => vm.Model.Comments, v => v.CommentsContainer.EntryValue).DisposeWith(disposables);
		}
		// Change monitoring starts only after every binding above is in place, and it is skipped
		// when there is no view model.
		ViewModel?.Model.StartChangeMonitoring();
	}

	/// <summary>
	/// Rebuilds all three custom-field panels together; this is used when the whole model is
	/// replaced.
	/// </summary>
	private void UpdateUi(CompositeDisposable disposables)
	{
		UpdateUninstallationCustomFields(disposables);
		UpdateInstallationCustomFields(disposables);
		UpdateCustomFields(disposables);
	}

	private void UpdateUninstallationCustomFields(CompositeDisposable disposables)
	{
		UpdateCustomFields(TransitionFormUninstallationSectionLayout.CustomFieldsContainer, ViewModel?.Model?.UnInstallModel?.CustomFieldsModel, disposables);
	}
	private void UpdateInstallationCustomFields(CompositeDisposable disposables)
	{
		UpdateCustomFields(TransitionFormInstallationSectionLayout.CustomFieldsContainer, ViewModel?.Model?.InstallModel?.CustomFieldsModel, disposables);
	}
	private void UpdateCustomFields(CompositeDisposable disposables)
	{
		UpdateCustomFields(this.CustomFieldsContainer, ViewModel?.Model?.CustomFieldsModel, disposables);
	}
	/// <summary>
	/// The panel is cleared first, so a missing view model or custom-field model leaves it empty,
	/// though its visibility stays as it was. Otherwise the panel collapses when there are no
	/// groups, and the fields are added with a rebuild callback and the shared disposables.
	/// </summary>
	private void UpdateCustomFields(StackPanel container, EntityCustomFieldsModel? customFieldsModel, CompositeDisposable disposables)
	{
		container.Children.Clear();
		if (ViewModel == null || customFieldsModel == null)
		{
			return;
		}
		container.Visibility = customFieldsModel.Groups.Any() ? Visibility.Visible : Visibility.Collapsed;
		Extensions.StackPanelExtensions.AddCustomFields(
			container,
			customFieldsModel.EntityDetails,
			ViewModel.CustomFieldFileManager,
			ViewModel.AutoCompleteProvider,
			customFieldsModel,
			() => UpdateCustomFields(disposables),
			disposables
		);
	}

	/// <summary>
	/// Hands the container a list copy of the current errors, then scrolls the form to its end
	/// whenever at least one error is present.
	/// </summary>
	private void UpdateErrorMessages()
	{
		if (ViewModel == null)
		{
			return;
		}
		ErrorContainer?.Refresh(ViewModel.Model.ErrorMessages.ToList());

		if (ViewModel.Model.ErrorMessages.Any())
		{
			ScrollViewer.ScrollToBottom();
		}
	}

	/// <summary>
	/// The binding above only pushes the model's value into the switch; this handler sends the
	/// user's toggle back to the model, treating a null IsChecked as false.
	/// </summary>
	private void UnInstallationSwitchButton_Click(object sender, RoutedEventArgs e)
	{
		ViewModel?.Model?.SetIsUninstallSelected(this.UnInstallationSwitchButton.IsChecked.GetValueOrDefault());
	}
}
