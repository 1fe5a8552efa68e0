/*
 * Saves a location's id, sync id, name and materialized path string and rebuilds a Location whose
 * path object holds only that string.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CaseCreateLocationAutoSave
{
    public long Id { get; set; }

    public long? SyncId { get; set; }

    public string? Name { get; set; }

    public string? LocationPath { get; set; }

    private CaseCreateLocationAutoSave()
    {
    }

    public CaseCreateLocationAutoSave(Location location)
    {
        ArgumentNullException.ThrowIfNull(location);

        Id = location.Id;
        SyncId = location.SyncId;
        Name = location.Name;

        // Only the Path string of MaterializedPath is kept; it is null when the location has no
        // materialized path.
        LocationPath = location.MaterializedPath?.Path;
    }

    /// <summary>
    /// A MaterializedPath is recreated only when a path was stored; otherwise the rebuilt
    /// location's MaterializedPath is null.
    /// </summary>
    public Location ToLocation()
    {
        return new Location
        {
            Id = Id,
            SyncId = SyncId,
            Name = Name,
            MaterializedPath = LocationPath == null ? null : new MaterializedPath
            {
                Path = LocationPath
            }
        };
    }
}
