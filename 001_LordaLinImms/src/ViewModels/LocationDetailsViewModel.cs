/*
 * Holds a location details model for display and offers a command that opens the device's map app
 * at the location's coordinates. The command can run only while the model's geolocation reports
 * IsValid, and Set replaces the model that feeds both.
 */
using System.Reactive;
using System.Reactive.Linq;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class LocationDetailsViewModel : ViewModel, IDataLoadTimeoutViewModel
{
    public static string LoadingText => AppResources.LoadingColonDetails;

    [Reactive]
    private bool dataLoadTimedOut;

    [Reactive]
    private LocationDetailsModel model;

    public ReactiveCommand<Unit, Unit> LaunchMapGeolocationCommand { get; }

    public LocationDetailsViewModel()
    {
        // WhenAnyValue follows the whole Model.Geolocation.IsValid path, so replacing Model
        // re-evaluates CanExecute, which is observed on the main thread.
        LaunchMapGeolocationCommand = ReactiveCommand.CreateFromTask(
            DoLaunchMapGeolocation,
            this.WhenAnyValue(vm => vm.Model.Geolocation.IsValid).ObserveOn(RxApp.MainThreadScheduler));
    }

    public void Set(LocationDetailsModel model)
    {
        Model = model;
    }

    private async Task DoLaunchMapGeolocation(CancellationToken ct = default)
    {
        // If either coordinate is null, nothing opens; longitude is cast to double for the MAUI
        // Location constructor.
        if (Model.Geolocation.Latitude.HasValue && Model.Geolocation.Longitude.HasValue)
        {
            await App.Essentials.Get<Microsoft.Maui.ApplicationModel.IMap>().OpenAsync(new Microsoft.Maui.Devices.Sensors.Location(Model.Geolocation.Latitude.Value, (double)Model.Geolocation.Longitude.Value), new Microsoft.Maui.ApplicationModel.MapLaunchOptions());
        }
    }
}
