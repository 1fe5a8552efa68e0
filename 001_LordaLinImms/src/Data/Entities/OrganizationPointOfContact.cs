/*
 * Joins an organization to a point of contact, and each setter goes through SetProperty. Configure
 * maps both links as cascading foreign keys and adds two unique indexes. The index on
 * PointOfContactId alone lets each point of contact appear in at most one row, so it can be linked
 * to only one organization.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;
   
public class OrganizationPointOfContact : EntityWithId, IEntityTypeConfiguration<OrganizationPointOfContact> {
   
   private Organization organization;
   public long? OrganizationId { get; set; }
   public Organization Organization {
      get => organization;
      set => SetProperty(ref organization, value);
   }
   
   private PointOfContact point;
   public long? PointOfContactId { get; set; }
   [BackingField(nameof(point))]
   public PointOfContact PointOfContact {
      get => point;
      set => SetProperty(ref point, value);
   }

   public void Configure(EntityTypeBuilder<OrganizationPointOfContact> entity) {
      
      Configure<OrganizationPointOfContact>(entity);
      
      entity.HasOne(p => p.Organization)
         .WithMany(p => p.PointsOfContact)
         .HasForeignKey(p => p.OrganizationId)
         .OnDelete(DeleteBehavior.Cascade);
      
      // WithMany() is called without an argument, so no collection navigation back to this join is
      // configured.
      entity.HasOne(p => p.PointOfContact)
         .WithMany()
         .HasForeignKey(p => p.PointOfContactId)
         .OnDelete(DeleteBehavior.Cascade);
      
      entity.HasIndex(p => p.PointOfContactId).IsUnique();
      entity.HasIndex(p => new { p.OrganizationId, p.PointOfContactId }).IsUnique();
      
   }
   
}
