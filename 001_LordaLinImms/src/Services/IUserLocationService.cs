/*
 * A session-scoped background service for device location. EnableLocationPull turns pulling on or
 * off, and GetLocation returns a MAUI Location or null; its validity period and timeout default to
 * zero.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Devices.Sensors;

namespace LordaLin.Imms.Services
{
    using Location = Microsoft.Maui.Devices.Sensors.Location;

    public interface IUserLocationService : ISessionScopedService, IBackgroundService
    {
        void EnableLocationPull(bool isEnabled);

        Task<Location?> GetLocation(TimeSpan validPeriod = default, TimeSpan timeout = default, CancellationToken ct = default);
    }
}
