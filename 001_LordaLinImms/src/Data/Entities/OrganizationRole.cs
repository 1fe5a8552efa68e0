/*
 * Records a role held by an organization. Configure cascades deletion from the organization and
 * stores Role as text. The unique index on OrganizationId and Role stops one organization from
 * holding the same role twice.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class OrganizationRole : EntityWithId, IEntityTypeConfiguration<OrganizationRole> {
   
   private Organization organization;
   public long? OrganizationId { get; set; }
   public Organization Organization {
      get => organization;
      set => SetProperty(ref organization, value);
   }

   private OrganizationRoleEnum? role;
   public OrganizationRoleEnum? Role {
      get => role;
      set => SetProperty(ref role, value);
   }
   
   public void Configure(EntityTypeBuilder<OrganizationRole> entity) {

      Configure<OrganizationRole>(entity);

      // The enum member's name is stored, not its number, so renaming an enum member changes the
      // value that existing rows must hold.
      entity.Property(p => p.Role).HasConversion<string>();
      
      entity.HasOne(p => p.Organization).WithMany(p => p.Roles)
         .HasForeignKey(p => p.OrganizationId)
         .OnDelete(DeleteBehavior.Cascade);
      
      entity.HasIndex(p => new { p.OrganizationId, p.Role }).IsUnique();
      
   }
}
