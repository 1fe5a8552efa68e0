using System.Linq;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

/// <summary>
/// Represents a container object that stores system and/or drawing information.
/// This is a value object to help populate a container selector button.
/// </summary>
public readonly struct DeviceContainer(
    long? systemId = null,
    long? systemSyncId = null,
    string? systemName = null,
    bool hasDrawings = false,
    long? drawingId = null,
    long? drawingSyncId = null,
    string? drawingName = null,
    bool allowDefaultSystem = false)
{
    public long? SystemId { get; } = systemId;
    public long? SystemSyncId { get; } = systemSyncId;
    public string? SystemName { get; } = systemName;
    public long? DrawingId { get; } = drawingId;
    public long? DrawingSyncId { get; } = drawingSyncId;
    public string? DrawingName { get; } = drawingName;
    public bool HasDrawings { get; } = hasDrawings;
    public bool AllowDefaultSystem { get; } = allowDefaultSystem;

    /// <summary>
    /// Clones the current instance without the drawing item.
    /// </summary>
    /// <returns>a device container of type <see cref="DeviceContainer"/> without the drawing component.</returns>
    public DeviceContainer CloneWithoutDrawing() => new(SystemId, SystemSyncId, SystemName, HasDrawings);

    /// <summary>
    /// All ids null, HasDrawings and AllowDefaultSystem false, so it resolves to the default
    /// container name.
    /// </summary>
    public static DeviceContainer Default => default;

    /// <summary>
    /// Resolves the name of the drawing, system, or default container.
    /// </summary>
    public string? Name
    {
        get
        {
            // A drawing wins over a system, and the default container name is used only when
            // neither is valid; the result is cut to 50 characters.
            var name = IsValidDrawing ? DrawingName : IsValidSystem ? SystemName : AppResources.MenuDefaultDeviceContainer;
            return name?.TruncateWithEllipsis(50);
        }
    }

    /// <summary>
    /// Returns the suffix of the value returned by <see cref="Name"/>.
    /// Example: "Shoe Line > Station 1 > Station 1.1", would be return "Station 1.1".
    /// </summary>
    public string ShortName => Name!.Split(">").Last().Trim();

    /// <summary>
    /// Indicates whether the system or default system is valid.
    /// </summary>
    public bool IsValidSystem =>
        // An empty system is not null, so check that condition first.
        SystemId is null or 0 ? AllowDefaultSystem : true; // Short-circuit

    /// <summary>
    /// Zero is treated the same as no drawing.
    /// </summary>
    public bool IsValidDrawing => DrawingSyncId.HasValue && DrawingSyncId.Value != 0L;

    /// <summary>
    /// True only when no valid system exists and either name matches the localized default label.
    /// </summary>
    public bool IsDefault => !IsValidSystem && (Name == AppResources.MenuDefaultDeviceContainer || SystemName == AppResources.MenuDefaultDeviceContainer);

    #region Equatable Members

    public override bool Equals(object? obj)
    {
        if (!(obj is DeviceContainer))
            return false;

        DeviceContainer container = (DeviceContainer)obj;
        // Name is compared after resolution and truncation, so containers whose names differ only
        // past 50 characters compare equal.
        return
            (container.SystemSyncId == SystemSyncId) &&
            (container.DrawingSyncId == DrawingSyncId) &&
            (container.HasDrawings == HasDrawings) &&
            (container.Name == Name) &&
            (container.AllowDefaultSystem == AllowDefaultSystem);
    }

    /// <summary>
    /// AllowDefaultSystem is left out of the hash; equal values still hash equally, since it is
    /// only an extra equality check.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(SystemSyncId, DrawingSyncId, HasDrawings, Name);

    public static bool operator ==(DeviceContainer container1, DeviceContainer container2) => container1.Equals(container2);

    public static bool operator !=(DeviceContainer container1, DeviceContainer container2) => !container1.Equals(container2);

    #endregion
}
