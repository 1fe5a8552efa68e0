/*
 * Assigns a role to a user, with an optional ContainerId placing the assignment somewhere.
 * Deleting either the role or the user deletes the assignment. Roles has this as its inverse.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class UserRole : EntityWithId, IEntityTypeConfiguration<UserRole>
{

    /// <summary>
    /// A plain indexed number; no relation is configured for it.
    /// </summary>
    long? containerId;
    public long? ContainerId
    {
        get => containerId;
        set => SetProperty(ref containerId, value);
    }


    public long? RoleId { get; set; }

    Role role;

    public Role Role
    {
        get => role;
        set => SetProperty(ref role, value);
    }


    public long? UserId { get; set; }

    User user;

    public User User
    {
        get => user;
        set => SetProperty(ref user, value);
    }


    /// <summary>
    /// Applies Configuration during creation of the database
    /// </summary>
    /// <param name="entity"></param>
    public void Configure(EntityTypeBuilder<UserRole> entity)
    {
        Configure<UserRole>(entity);
        entity
            .HasOne(p => p.Role)
            .WithMany()
            .HasForeignKey(p => p.RoleId)
            .OnDelete(DeleteBehavior.Cascade);
        entity
            .HasOne(p => p.User)
            .WithMany(p => p.Roles)
            .HasForeignKey(p => p.UserId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => p.ContainerId);
        // ContainerId is not part of this unique pair. A given user can therefore hold a given
        // role in only one row, whatever the container.
        entity.HasIndex(p =>
            new { UserId = p.UserId, RoleId = p.RoleId })
            .IsUnique();
    }

}
