/*
 * Keeps a person's id, sync id and full name for the snapshot and rebuilds a new Person carrying
 * just those three values, with other properties left at their defaults.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CaseCreatePersonAutoSave
{
    public long Id { get; set; }

    public long? SyncId { get; set; }

    public string? FullName { get; set; }

    private CaseCreatePersonAutoSave()
    {
    }

    public CaseCreatePersonAutoSave(Person person)
    {
        ArgumentNullException.ThrowIfNull(person);

        Id = person.Id;
        SyncId = person.SyncId;
        FullName = person.FullName;
    }

    public Person ToPerson()
    {
        return new Person
        {
            Id = Id,
            SyncId = SyncId,
            FullName = FullName
        };
    }
}
