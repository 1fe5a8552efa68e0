/*
 * Join row linking one Role to one Permission. Its configuration ties both keys to their parents'
 * collections, deletes the row when either parent is deleted, and rejects a second row for the
 * same pair.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class RolePermission : EntityWithId, IEntityTypeConfiguration<RolePermission>
    {
        
        #region Role
        private Role? _role;
        public long? RoleId { get; set; }
        public Role? Role { get => _role; set =>SetProperty(ref _role, value); }
        #endregion

        #region Permission
        private Permission? _permission;
        public long? PermissionId { get; set; }
        public Permission? Permission { get => _permission; set => SetProperty(ref _permission, value); }
        #endregion

        public void Configure(EntityTypeBuilder<RolePermission> entity)
        {
            Configure<RolePermission>(entity);
            entity.HasOne(p => p.Role).WithMany(p => p.Permissions).HasForeignKey(p => p.RoleId).OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(p => p.Permission).WithMany(p => p.Permissions).HasForeignKey(p => p.PermissionId).OnDelete(DeleteBehavior.Cascade);
            // The index is unique over the pair, so saving a permission a role already has fails.
            // For example, a second row with RoleId 3 and PermissionId 7 is rejected.
            entity.HasIndex(p => new {
                p.RoleId,
                p.PermissionId
            }).IsUnique();
        }
    }
}
