/*
 * Links one user permission to one contract, narrowing where the permission applies. Both foreign
 * keys are required. The pair is unique in the database and also forms the entity's composite key.
 * Deleting either the permission or the contract deletes the link row, so a link never outlives
 * the two rows it joins.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class UserPermissionContract : DataEntity, IHasCompositeKey, IHasContract, IEntityTypeConfiguration<UserPermissionContract>
{

    /// <summary>
    /// Non-nullable with Required, so a row cannot be saved without a permission.
    /// </summary>
    [Required]
    public long UserPermissionId { get; set; }
    UserPermission userPermission;
    public UserPermission UserPermission
    {
        get => userPermission;
        set => SetProperty(ref userPermission, value);
    }


    /// <summary>
    /// Also required, so every link names exactly one contract.
    /// </summary>
    [Required]
    public long ContractId { get; set; }
    Contract contract;
    public Contract Contract
    {
        get => contract;
        set => SetProperty(ref contract, value);
    }


    /// <summary>
    /// Unique Identity of the Entity comprised of the UserPermission and the Contract
    /// </summary>
    [NotMapped]
    public object CompositeKey =>
        UniqueKey.CompositeOf(
            UniqueKey.Of(userPermission),
            UniqueKey.Of(contract)
        );

    /// <summary>
    /// Include the entity identified by this entities composite key
    /// </summary>
    /// <returns></returns>
    public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q) =>
        q.Cast<UserPermissionContract>()
            .Include(it => it.UserPermission)
            .Include(it => it.Contract);

    /// <summary>
    /// Applies Configuration during creation of the database
    /// </summary>
    /// <param name="entity"></param>
    public void Configure(EntityTypeBuilder<UserPermissionContract> entity)
    {
        Configure<UserPermissionContract>(entity);
        // Fills UserPermission.Contracts from the other side. Removing a permission removes its
        // contract links.
        entity
            .HasOne(p => p.UserPermission)
            .WithMany(p => p.Contracts)
            .HasForeignKey(p => p.UserPermissionId)
            .OnDelete(DeleteBehavior.Cascade);
        // WithMany has no argument, so Contract has no collection of these rows. Deleting a
        // contract still cascades to them.
        entity
            .HasOne(p => p.Contract)
            .WithMany()
            .HasForeignKey(p => p.ContractId)
            .OnDelete(DeleteBehavior.Cascade);
        // A permission can name a given contract only once. Adding permission 5 with contract 9
        // twice fails on the second insert.
        entity.HasIndex(p =>
            new { UserPermissionId = p.UserPermissionId, ContractId = p.ContractId })
            .IsUnique();
    }

}
