/*
 * Node of a device tree for picking, whose label combines an optional display name with its Name.
 */
namespace LordaLin.Imms.ViewModels;

public class SystemPickerDeviceRecord : HierarchicalObject<SystemPickerDeviceRecord>
{
    public string? DisplayName { get; init; }

    public DeviceClass? DeviceClass { get; init; }

    public override SystemPickerDeviceRecord? Parent { get; set; }

    public override ICollection<SystemPickerDeviceRecord>? Children { get; set; }

    public string ResolveName => !string.IsNullOrWhiteSpace(DisplayName) ? $"{DisplayName} ({Name})" : Name!;

    /// <summary>
    /// Walks up the Parent links and inserts each label at the front, so the root comes first; root
    /// Name Plant and a child with display name Pump and Name P1, joined with " / ", give "Plant /
    /// Pump (P1)".
    /// </summary>
    public static string GetParentString(SystemPickerDeviceRecord device, string separator = "")
    {
        ArgumentNullException.ThrowIfNull(device, nameof(device));
        var parents = new List<string> { device.ResolveName };
        var parent = device.Parent;
        while (parent != null)
        {
            parents.Insert(0, parent.ResolveName);
            parent = parent.Parent;
        }
        return string.Join(separator, parents);
    }
}
