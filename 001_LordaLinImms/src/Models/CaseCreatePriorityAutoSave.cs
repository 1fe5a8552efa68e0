/*
 * Saves a priority's id, sync id, name and color and rebuilds a new Priority from exactly those
 * values. Every other property of the rebuilt priority keeps its default value.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CaseCreatePriorityAutoSave
{
    public long Id { get; set; }

    public long? SyncId { get; set; }

    public string? Name { get; set; }

    public int Color { get; set; }

    private CaseCreatePriorityAutoSave()
    {
    }

    public CaseCreatePriorityAutoSave(Priority priority)
    {
        ArgumentNullException.ThrowIfNull(priority);

        Id = priority.Id;
        SyncId = priority.SyncId;
        Name = priority.Name;
        Color = priority.Color;
    }

    public Priority ToPriority()
    {
        return new Priority
        {
            Id = Id,
            SyncId = SyncId,
            Name = Name,
            Color = Color
        };
    }
}
