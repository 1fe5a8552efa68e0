/*
 * Describes one permission. It names the target entity and a persistence entity, and holds mode,
 * scope, category, display text, two flags and created and updated stamps. Roles link to it
 * through RolePermission rows. Configure stores the three enums as their member names and sets the
 * creator and updater keys to null when that user is deleted. A unique index allows one permission
 * per Entity and Mode pair.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;


namespace LordaLin.Imms.Data.Entities;

public class Permission : EntityWithId, IEntityTypeConfiguration<Permission> {

   private PermissionCategory? category;
   public PermissionCategory? Category {
      get => category;
      set => SetProperty(ref category, value);
   }

   private bool containerRequired = false;
   public bool ContainerRequired {
      get => containerRequired;
      set => SetProperty(ref containerRequired, value);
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

   private string description;
   [MaxLength(8000)]
   public string Description {
      get => description;
      set => SetProperty(ref description, value);
   }

   private string displayName;
   [MaxLength(1024)]
   public string DisplayName {
      get => displayName;
      set => SetProperty(ref displayName, value);
   }

   private string entity;
   [MaxLength(1024)]
   public string Entity {
      get => entity;
      set => SetProperty(ref entity, value);
   }

   private string group;
   /// <summary>
   /// The property is Grouping but the field is group, so BackingField names the field for EF Core.
   /// By convention the column still takes the property's name.
   /// </summary>
   [MaxLength(10485760)]
   [BackingField(nameof(group))]
   public string Grouping {
      get => group;
      set => SetProperty(ref group, value);
   }

   private PermissionMode? mode;
   public PermissionMode? Mode {
      get => mode;
      set => SetProperty(ref mode, value);
   }

   private ICollection<RolePermission> permissions;
   /// <summary>
   /// Pairs with RolePermission.Permission. The string name is not checked at compile time.
   /// </summary>
   [InverseProperty("Permission")]
   public ICollection<RolePermission> Permissions {
      get => permissions;
      set => SetProperty(ref permissions, value);
   }

   private string persistenceEntity;
   [MaxLength(10485760)]
   public string PersistenceEntity {
      get => persistenceEntity;
      set => SetProperty(ref persistenceEntity, value);
   }

   private PermissionScope? scope;
   public PermissionScope? Scope {
      get => scope;
      set => SetProperty(ref scope, value);
   }

   private bool singleMode = false;
   public bool SingleMode {
      get => singleMode;
      set => SetProperty(ref singleMode, value);
   }

   private string subCategory;
   public string SubCategory {
      get => subCategory;
      set => SetProperty(ref subCategory, value);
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

   public void Configure(EntityTypeBuilder<Permission> entity) {

      Configure<Permission>(entity);

      // Category, Mode and Scope are all stored as enum member names, so renaming an enum member
      // changes the text that existing rows must hold.
      entity.Property(p => p.Category).HasConversion<string>();

      entity.Property(p => p.Mode).HasConversion<string>();

      entity.Property(p => p.Scope).HasConversion<string>();

      // Removing the creating user keeps the permission and nulls CreatedById. UpdatedById on the
      // next line is handled the same way.
      entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(DeleteBehavior.SetNull);

      entity.HasOne(p => p.UpdatedBy).WithMany().HasForeignKey(p => p.UpdatedById).OnDelete(DeleteBehavior.SetNull);

      // A second permission with the same Entity text and Mode is rejected by the database.
      entity.HasIndex(p => new { p.Entity, p.Mode }).IsUnique();
   }
}
