/*
 * Presents a device link from the side of a given device, showing the other end's name and the
 * provider's status.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class DeviceLinkModel
{
    public DeviceLinkModel(DeviceLink deviceLink, long deviceId)
    {
        Provider = deviceLink.Provider!;
        From = deviceLink.From!;
        To = deviceLink.To!;
        // For example, a link from A to B viewed with B's id is incoming, so Name shows A.
        Incoming = To?.Id == deviceId;
    }

    public Device Provider { get; }
    private Device? From { get; }
    private Device? To { get; }
    public bool Incoming { get; }

    public string DirectionText => Incoming ? AppResources.FromColon : AppResources.ToColon;

    public string Name => Incoming ? From?.ResolveName ?? AppResources.NSlashA : To?.ResolveName ?? AppResources.NSlashA;

    public string ProviderStatus => Provider.State?.Name ?? AppResources.NotAvailable;

    /// <summary>
    /// A provider with no state gives color 0 before conversion.
    /// </summary>
    public int ProviderStatusArgbColor => (Provider.State?.Color ?? 0).ToArgbColor();
}
