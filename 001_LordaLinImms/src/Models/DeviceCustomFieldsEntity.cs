/*
 * Supplies the entity details used for a device's custom fields, loading the device the first time
 * it is needed and reusing it afterwards.
 */
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Models;

public sealed class DeviceCustomFieldsEntity(IHasUserSession hasUserSession, long deviceId) : DeviceBaseCustomFieldsEntity(hasUserSession, deviceId)
{
    public override async Task<EntityDetailsModel> GetEntityDetailsAsync(DataContext dc, CancellationToken ct = default)
    {
        Device ??= await GetDeviceAsync(dc, ct);

        // A missing device is logged and tracked with its id, yet a details model is still
        // returned with a null id, name and sync id.
        if (Device == null)
        {
            Logging.GetLogger(GetType()).LogInformation("Device == null");
            CrashHelper.TrackError(new InvalidOperationException("Device == null"), new Dictionary<string, string> { { "Device", DeviceId.ToString() } });
        }

        return new EntityDetailsModel(Device?.Id, Device?.ResolveName, CustomFieldEntityType.Device, Device?.SyncId);
    }
}
