/*
 * Keeps a device state's id, sync id, name and color in saved form and turns them back into a
 * DeviceState, reusing a matching existing state where one is supplied.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CaseCreateDeviceStateAutoSave
{
    public long Id { get; set; }

    public long? SyncId { get; set; }

    public string? Name { get; set; }

    public int Color { get; set; }

    private CaseCreateDeviceStateAutoSave()
    {
    }

    public CaseCreateDeviceStateAutoSave(DeviceState state)
    {
        ArgumentNullException.ThrowIfNull(state);

        Id = state.Id;
        SyncId = state.SyncId;
        Name = state.Name;
        Color = state.Color;
    }

    /// <summary>
    /// Returns the first matching candidate in list order; with no candidates or no match, a new
    /// DeviceState holding the four stored values is built.
    /// </summary>
    public DeviceState ToDeviceState(IList<DeviceState>? candidates = null)
    {
        var result = candidates?.FirstOrDefault(Matches);

        return result ?? new DeviceState
        {
            Id = Id,
            SyncId = SyncId,
            Name = Name,
            Color = Color
        };
    }

    /// <summary>
    /// Null candidates never match. A candidate matches on SyncId when a SyncId is stored, or on Id
    /// when the stored Id is positive; stored Id 0 with no SyncId matches nothing, so a new object
    /// is built.
    /// </summary>
    private bool Matches(DeviceState state) =>

        state is not null &&
        (SyncId.HasValue && state.SyncId == SyncId ||
         Id > 0 && state.Id == Id);
}
