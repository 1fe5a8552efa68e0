/*
 * Lists one user newly assigned by an SRUpdate, as a row pointing to the update and to the User,
 * with its own Uuid. Configure fills SRUpdate.Assigned from the update link and cascades deletes
 * from either the update or the user. Two unique indexes apply: one on Uuid, and one on (UpdateId,
 * UserId), so a user is assigned at most once per update.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRUpdateAssignee : EntityWithId, IHasUUID, IEntityTypeConfiguration<SRUpdateAssignee>
{
    private SRUpdate _update;
    private User _user;
    private string _uuid;

    // Foreign key to Update
    public long? UpdateId { get; set; }

    public SRUpdate Update
    {
        get => _update;
        set => SetProperty(ref _update, value);
    }

    public long? UserId { get; set; }

    public User User
    {
        get => _user;
        set => SetProperty(ref _user, value);
    }

    /// <summary>
    /// 36 characters fits a UUID in its usual hyphenated text form.
    /// </summary>
    [MaxLength(36)]
    public string Uuid // EntityUpdate details (translate to external id)
    {
        get => _uuid;
        set => SetProperty(ref _uuid, value);
    }

    public void Configure(EntityTypeBuilder<SRUpdateAssignee> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Update) // Update
            .WithMany(p => p.Assigned)
            .HasForeignKey(p => p.UpdateId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.User) // User
            .WithMany()
            .HasForeignKey(p => p.UserId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => p.Uuid).IsUnique();
        entity.HasIndex(p => new { p.UpdateId, p.UserId }).IsUnique();
    }
}
