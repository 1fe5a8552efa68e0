/*
 * Geolocation for Windows that reports itself as disabled. It never listens, both location queries
 * return null, starting to listen returns false and stopping does nothing. The two events are
 * never raised, so the unused-event warning is suppressed around them.
 */
#nullable enable
using Microsoft.Maui.Devices.Sensors;

namespace LordaLin.Imms.Wpf.Utilities
{
    using Location = Microsoft.Maui.Devices.Sensors.Location;

    internal sealed class WinGeolocationImpl : IGeolocation
    {
#pragma warning disable CS0067 // The event is never used
        public event EventHandler<GeolocationLocationChangedEventArgs>? LocationChanged;
        public event EventHandler<GeolocationListeningFailedEventArgs>? ListeningFailed;
#pragma warning restore CS0067 // The event is never used

        public bool IsListeningForeground  => false;

        public bool IsEnabled => false;

        public Task<Location?> GetLastKnownLocationAsync() => Task.FromResult<Location?>(null);

        public Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken ct) => Task.FromResult<Location?>(null);
        
        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);

        public void StopListeningForeground() { }
    }
}
