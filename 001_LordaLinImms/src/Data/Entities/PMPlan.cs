/*
 * Plan with a name, a description, an interval in days, created and updated stamps, and four child
 * collections: device types, devices, work forms and locations. Each collection is paired through
 * InverseProperty with a Plan navigation on the child. Configure cascades deletion from the
 * contract and sets the creator and updater keys to null when that user is deleted. It indexes
 * Name without making it unique.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PMPlan : EntityWithId, INamed, IDescribed, IHasContract, IEntityTypeConfiguration<PMPlan> {

   private Contract contract; 
   public long? ContractId { get; set; }
   public Contract Contract {
      get => contract;
      set => SetProperty(ref contract, value);
   }
   
   private DateTime? created;
   public DateTime? Created {
      get => created;
      set => SetProperty(ref created, value);
   }

   private User createdBy;
   public long? CreatedById { get; set;}
   public User CreatedBy {
      get => createdBy;
      set => SetProperty(ref createdBy, value);
   }

   /// <summary>
   /// Not nullable, so a new plan holds 0 until it is set.
   /// </summary>
   private int daysInterval;
   public int DaysInterval {
      get => daysInterval;
      set => SetProperty(ref daysInterval, value);
   }

   private string description;
   [MaxLength(16384)]
   public string Description {
      get => description;
      set => SetProperty(ref description, value);
   }

   private ICollection<PMPlanDeviceType> deviceTypes;
   /// <summary>
   /// The inverse is named by a string, so renaming the child's Plan navigation breaks this pairing
   /// without a compile error. The same holds for the other three collections.
   /// </summary>
   [InverseProperty("Plan")]
   public ICollection<PMPlanDeviceType> DeviceTypes {
      get => deviceTypes;
      set => SetProperty(ref deviceTypes, value);
   }

   private ICollection<PMPlanDevice> devices;
   [InverseProperty("Plan")]
   public ICollection<PMPlanDevice> Devices {
      get => devices;
      set => SetProperty(ref devices, value);
   }

   private ICollection<PMPlanWorkForm> forms;
   [InverseProperty("Plan")]
   public ICollection<PMPlanWorkForm> Forms {
      get => forms;
      set => SetProperty(ref forms, value);
   }

   private ICollection<PMPlanLocation> locations;
   [InverseProperty("Plan")]
   public ICollection<PMPlanLocation> Locations {
      get => locations;
      set => SetProperty(ref locations, value);
   }

   private string name;
   public string Name { 
      get => name; 
      set => SetProperty(ref name, value);
   }

   private DateTime? updated;
   public DateTime? Updated {
      get => updated;
      set => SetProperty(ref updated, value);
   }

   private User updatedBy;
   public long? UpdatedById { get; set;}
   public User UpdatedBy {
      get => updatedBy;
      set => SetProperty(ref updatedBy, value);
   }

   public void Configure(EntityTypeBuilder<PMPlan> entity) {

      Configure<PMPlan>(entity);

      // Deleting the contract deletes its plans. A plan with a null ContractId has no contract to
      // cascade from.
      entity.HasOne(p => p.Contract).WithMany().HasForeignKey(p => p.ContractId).OnDelete(DeleteBehavior.Cascade);

      // Deleting a user keeps the plan and clears CreatedById. UpdatedById is handled the same way
      // below.
      entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(DeleteBehavior.SetNull);

      entity.HasOne(p => p.UpdatedBy).WithMany().HasForeignKey(p => p.UpdatedById).OnDelete(DeleteBehavior.SetNull);

      // The index is not unique, so two plans may share a name.
      entity.HasIndex(p => p.Name);
   }
}
