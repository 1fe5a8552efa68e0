using System.Reactive.Disposables;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for LocationDetailsView.xaml
/// </summary>
public partial class LocationDetailsView
{
	public LocationDetailsView()
	{
		InitializeComponent();
	}

	protected override void OnViewModelChanged(CompositeDisposable disposables)
	{
		base.OnViewModelChanged(disposables);

		if (ViewModel is not null)
		{
			// The map command is bound only while a view model is present. The binding is released
			// with the disposables when the view model changes.
			this
				.BindCommand(this.ViewModel, vm => vm.LaunchMapGeolocationCommand, v => v.GeolocationLayout, null)
				.DisposeWith(disposables);

			// The rows are refilled whenever the container sets a new model.
			this.ViewModel.WhenAnyValue(vm => vm.Model)
				.Where(model => model != null)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(UpdateDetailsUi)
				.DisposeWith(disposables);
		}
	}

	/// <summary>
	/// Fills each row with its name and the model's value; a row whose value the model leaves
	/// empty (and has no placeholder for) is collapsed.
	/// </summary>
	private void UpdateDetailsUi(LocationDetailsModel model)
	{
		SetEntry(NameEntry, AppResources.Name, model.Name);
		SetEntry(DescriptionEntry, AppResources.Description, model.Description);
		SetEntry(TypeEntry, AppResources.LocationType, model.LocationTypeName);
		SetEntry(ParentEntry, AppResources.Parent, model.Parent?.FullPathName ?? model.Parent?.Name);
		SetEntry(AddressEntry, AppResources.Address, model.AddressText);

		// The geolocation row always shows: its text is N/A when the coordinates are not valid,
		// and the map command is then disabled.
		GeolocationLayout.EntryName = AppResources.Geolocation;
		GeolocationLayout.EntryValue = model.GeolocationText;

		SetEntry(ContractsEntry, AppResources.Contracts, string.Join(", ", (model.Contracts ?? new HashSet<Contract>()).Select(contract => contract.Name)));
	}

	private static void SetEntry(DetailsEntryLayout entry, string name, string? value)
	{
		entry.EntryName = name;
		entry.EntryValue = value ?? string.Empty;
		entry.Visibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
	}
}
