using System.Reactive.Disposables;
using LordaLin.Imms.ViewModels;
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
		}
	}
}
