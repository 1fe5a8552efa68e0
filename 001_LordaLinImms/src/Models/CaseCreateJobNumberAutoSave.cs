/*
 * Keeps a job number's id, sync id, name and composite number and rebuilds a new JobNumber from
 * those four values. Any other property of the entity is left at its default on the rebuilt
 * object.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CaseCreateJobNumberAutoSave
{
    public long Id { get; set; }

    public long? SyncId { get; set; }

    public string? Name { get; set; }

    public string? CompositeJobNumber { get; set; }

    private CaseCreateJobNumberAutoSave()
    {
    }

    public CaseCreateJobNumberAutoSave(JobNumber jobNumber)
    {
        ArgumentNullException.ThrowIfNull(jobNumber);

        Id = jobNumber.Id;
        SyncId = jobNumber.SyncId;
        Name = jobNumber.Name;
        CompositeJobNumber = jobNumber.CompositeJobNumber;
    }

    public JobNumber ToJobNumber()
    {
        return new JobNumber
        {
            Id = Id,
            SyncId = SyncId,
            Name = Name,
            CompositeJobNumber = CompositeJobNumber,
        };
    }
}
