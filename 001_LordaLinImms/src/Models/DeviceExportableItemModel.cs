/*
 * Flattens a device and its related type, asset, state, parent, location and manufacturer into
 * strings for export. ClassMap names DeviceExportableMap as the CSV mapping.
 */
using System;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public class DeviceExportableItemModel : BaseExportableItemModel
{
    public string ResolveName { get; }
    public string TypeName { get; }
    public string AssetTag { get; }
    public string SerialNumber { get; }
    public string StateName { get; }
    public string System { get; }
    public string ParentName { get; }
    public string LocationPath { get; }
    public string Make { get; }
    public string Model { get; }
    public string Description { get; }

    /// <summary>
    /// Every missing link in a navigation chain yields an empty string, so no exported field is
    /// null. The system name comes from the caller rather than from the device.
    /// </summary>
    public DeviceExportableItemModel(Device device, string? system)
    {
        ResolveName = device.ResolveName ?? String.Empty;
        TypeName = device.Type?.Name ?? String.Empty;
        AssetTag = device.Asset?.Tag ?? String.Empty;
        SerialNumber = device.Asset?.SerialNum ?? String.Empty;
        StateName = device.State?.Name ?? String.Empty;
        ParentName = device.Parent?.ResolveName ?? String.Empty;
        LocationPath = device.Location?.FullPathName ?? String.Empty;
        Make = device.Asset?.Model?.Manufacturer?.Name ?? String.Empty;
        Model = device.Asset?.Model?.Name ?? String.Empty;
        Description = device.Description ?? String.Empty;
        System = system ?? String.Empty;

        // Custom field values are taken from the device for the CustomFields property of the base
        // class.
        CustomFields = device.GetCustomFieldValues();
    }

    public override Type ClassMap() => typeof(DeviceExportableMap);
}
