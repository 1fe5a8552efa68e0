/*
 * Keeps a resolution's id, sync id and name for the snapshot and rebuilds a new Resolution
 * carrying only those three values, with the rest left at their defaults.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CaseCreateResolutionAutoSave
{
    public long Id { get; set; }

    public long? SyncId { get; set; }

    public string? Name { get; set; }

    private CaseCreateResolutionAutoSave()
    {
    }

    public CaseCreateResolutionAutoSave(Resolution resolution)
    {
        ArgumentNullException.ThrowIfNull(resolution);

        Id = resolution.Id;
        SyncId = resolution.SyncId;
        Name = resolution.Name;
    }

    public Resolution ToResolution()
    {
        return new Resolution
        {
            Id = Id,
            SyncId = SyncId,
            Name = Name
        };
    }
}
