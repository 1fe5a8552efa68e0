/*
 * Keeps a user's id, sync id, full name and name and rebuilds a new User holding only those four
 * values, with other properties left at their defaults.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CaseCreateUserAutoSave
{
    public long Id { get; set; }

    public long? SyncId { get; set; }

    public string? FullName { get; set; }

    public string? Name { get; set; }

    private CaseCreateUserAutoSave()
    {
    }

    public CaseCreateUserAutoSave(User user)
    {
        ArgumentNullException.ThrowIfNull(user);

        Id = user.Id;
        SyncId = user.SyncId;
        FullName = user.FullName;
        Name = user.Name;
    }

    public User ToUser()
    {
        return new User
        {
            Id = Id,
            SyncId = SyncId,
            FullName = FullName,
            Name = Name
        };
    }
}
