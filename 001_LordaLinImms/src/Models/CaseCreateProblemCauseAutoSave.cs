/*
 * Keeps a problem cause's id, sync id and name in the snapshot and rebuilds a new ProblemCause
 * holding just those three values, with other properties at defaults.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CaseCreateProblemCauseAutoSave
{
    public long Id { get; set; }

    public long? SyncId { get; set; }

    public string? Name { get; set; }

    private CaseCreateProblemCauseAutoSave()
    {
    }

    public CaseCreateProblemCauseAutoSave(ProblemCause cause)
    {
        ArgumentNullException.ThrowIfNull(cause);

        Id = cause.Id;
        SyncId = cause.SyncId;
        Name = cause.Name;
    }

    public ProblemCause ToProblemCause()
    {
        return new ProblemCause
        {
            Id = Id,
            SyncId = SyncId,
            Name = Name
        };
    }
}
