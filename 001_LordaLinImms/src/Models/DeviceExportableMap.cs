/*
 * CsvHelper class map that defines the exported device columns, binding each one to a
 * DeviceExportableItemModel property and giving it a header from the app's resource strings.
 */
using CsvHelper.Configuration;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class DeviceExportableMap : ClassMap<DeviceExportableItemModel>
{
    public DeviceExportableMap()
    {
        // Header text is read from AppResources when the map is constructed, so a new map picks up
        // whatever resource values are current at that moment.
        Map(m => m.ResolveName, true)
            .Name(AppResources.UniqueId);

        Map(m => m.TypeName, true)
            .Name(AppResources.Type);

        Map(m => m.AssetTag, true)
            .Name(AppResources.AssetTag);

        Map(m => m.SerialNumber, true)
            .Name(AppResources.SerialNumber);

        Map(m => m.StateName, true)
            .Name(AppResources.Status);

        Map(m => m.ParentName, true)
            .Name(AppResources.Parent);

        Map(m => m.System, true)
            .Name(AppResources.SystemString);

        Map(m => m.LocationPath, true)
            .Name(AppResources.Location);

        Map(m => m.Make, true)
            .Name(AppResources.Manufacturer);

        Map(m => m.Model, true)
            .Name(AppResources.Model);

        Map(m => m.Description, true)
            .Name(AppResources.Description);
    }
}
