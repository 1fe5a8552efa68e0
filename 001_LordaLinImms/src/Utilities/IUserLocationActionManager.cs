/*
 * Declares an async update from a location; the alias binds Location to the MAUI sensors type.
 */
using Microsoft.Maui.Devices.Sensors;

namespace LordaLin.Imms.Utilities
{
    using Location = Microsoft.Maui.Devices.Sensors.Location;

    public interface IUserLocationActionManager
    {
        Task UpdateGeoLocationAsync(Location location, CancellationToken ct = default);
    }
}
