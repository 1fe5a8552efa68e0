/*
 * Grants a user a permission mode on an entity named by a string, optionally narrowed to specific
 * contracts through UserPermissionContract rows. The composite key and the unique index use the
 * same three parts: user, entity and mode. Deleting the user deletes their permissions.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class UserPermission : DataEntity, IHasCompositeKey, IEntityTypeConfiguration<UserPermission>
{

    ICollection<UserPermissionContract> contracts;
    public ICollection<UserPermissionContract> Contracts
    {
        get => contracts;
        set => SetProperty(ref contracts, value);
    }


    string entity;
    public string Entity
    {
        get => entity;
        set => SetProperty(ref entity, value);
    }


    /// <summary>
    /// Stored as a flag only; it does not appear in the key or the index.
    /// </summary>
    bool global;
    public bool Global
    {
        get => global;
        set => SetProperty(ref global, value);
    }


    PermissionMode? mode;
    public PermissionMode? Mode
    {
        get => mode;
        set => SetProperty(ref mode, value);
    }


    public long? UserId { get; set; }

    User user;
    public User User
    {
        get => user;
        set => SetProperty(ref user, value);
    }


    /// <summary>
    /// Builds identity from the user plus the entity and mode. Two rows for user 7 on the same
    /// entity with different modes therefore get different keys.
    /// </summary>
    public object CompositeKey =>
        UniqueKey.CompositeOf(
            UniqueKey.Of(user),
            UniqueKey.CompositeOf(
                entity,
                mode
            )
        );

    /// <summary>
    /// Loads User with each row so that the user field read by CompositeKey is populated.
    /// </summary>
    public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q) =>
        q.Cast<UserPermission>()
            .Include(it => it.User);

    /// <summary>
    /// Applies Configuration during creation of the database
    /// </summary>
    /// <param name="entity"></param>
    public void Configure(EntityTypeBuilder<UserPermission> entity)
    {
        Configure<UserPermission>(entity);
        entity
            .HasOne(p => p.User)
            .WithMany(p => p.Permissions)
            .HasForeignKey(p => p.UserId)
            .OnDelete(DeleteBehavior.Cascade);
        // The mode is stored by enum member name rather than number.
        entity.Property(p => p.Mode).HasConversion<string>();
        // Enforces in the database the same uniqueness that CompositeKey expresses in code.
        entity.HasIndex(p =>
            new
            {
                UserId = p.UserId,
                Entity = p.Entity,
                Mode = p.Mode
            })
            .IsUnique();
    }

}
