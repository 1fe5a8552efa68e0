/*
 * Membership row linking one organization to one user. Both keys are required, and deleting either
 * side cascades to this row. CompositeKey is built from the loaded navigation objects, not from
 * the key columns, so IncludeCompositeKey eagerly loads both navigations for queries that need
 * that key.
 */
using LordaLin.Imms.Client;

using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

public class OrganizationUser : DataEntity, IHasCompositeKey, IEntityTypeConfiguration<OrganizationUser> {

   private Organization organization;
   [Required]
   public long OrganizationId { get; set; }
   public Organization Organization {
      get => organization;
      set => SetProperty(ref organization, value, nameof(Organization));
   }
   
   private User user;
   [Required]
   public long UserId { get; set; }
   public User User {
      get => user;
      set => SetProperty(ref user, value, nameof(User));
   }

   /// <summary>
   /// Reads the organization and user fields, not OrganizationId or UserId, so the navigations must
   /// be loaded, as IncludeCompositeKey does, for the key to reflect this row.
   /// </summary>
   [NotMapped] public object CompositeKey => UniqueKey.CompositeOf(UniqueKey.Of(organization), UniqueKey.Of(user));
   /// <summary>
   /// Cast treats every element of q as an OrganizationUser. The two Include calls load exactly the
   /// navigations that CompositeKey reads.
   /// </summary>
   public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q) => q.Cast<OrganizationUser>().Include(it => it.Organization).Include(it => it.User);

   public void Configure(EntityTypeBuilder<OrganizationUser> entity) {
      
      Configure<OrganizationUser>(entity);
   
      entity.HasOne(p => p.Organization)
         .WithMany(p => p.Employees)
         .HasForeignKey(p => p.OrganizationId).OnDelete(DeleteBehavior.Cascade);

      entity.HasOne(p => p.User)
         .WithMany()
         .HasForeignKey(p => p.UserId).OnDelete(DeleteBehavior.Cascade);
      
      // Allows one row per organization and user pair.
      entity.HasIndex(p => new { p.OrganizationId, p.UserId}).IsUnique();
      
   }
   
}
