/*
 * Identifies a recent user by id alone. LastUpdated is excluded from equality and hashing, so a
 * set keeps one entry per user.
 */
namespace LordaLin.Imms.Models;

public class RecentUserModel
{
    public long Id { get; }

    public DateTime LastUpdated { get; set; } = DateTime.Now;

    public RecentUserModel(long id)
    {
        Id = id;
    }

    public override bool Equals(object? obj)
    {
        return obj is RecentUserModel other && Id == other.Id;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }
}
