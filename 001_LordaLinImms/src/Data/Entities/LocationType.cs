/*
 * Model location types for Entity Framework Core: each LocationType names a kind of location, may
 * be a root, and lists which other types it may sit under and which EAV attributes it carries.
 * Allowed parents are a self-referencing many-to-many relation stored as LocationTypeParent rows,
 * and attributes are LocationTypeAttribute rows linking a type to a LocationAttribute. Each class
 * is its own IEntityTypeConfiguration, and each Configure runs the base mapping before adding
 * keys, cascades and unique indexes.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace LordaLin.Imms.Data.Entities;

public class LocationType:
    EntityWithId, LordaLin.Imms.Client.INamed, LordaLin.Imms.Client.IDescribed, IEntityTypeConfiguration<LocationType>
{
    /// <summary>
    /// Both collections start as null despite the non-nullable type, so AllowedParents and
    /// Attributes stay null until they are assigned or loaded by EF.
    /// </summary>
    private ICollection<LocationTypeParent> allowedParents = null!;
    private ICollection<LocationTypeAttribute> attributes = null!;
    private bool canBeRoot;
    private string? description;
    private GeolocationType? geolocationType;
    private DateTime? lastModified;
    private string? name;

    /// <summary>
    /// Paired with LocationTypeParent.Type, so this holds the rows where this type is the child;
    /// the Parent side has no back collection.
    /// </summary>
    [InverseProperty(nameof(LocationTypeParent.Type))]
    public ICollection<LocationTypeParent> AllowedParents { get => allowedParents; set => SetProperty(ref allowedParents, value); }

    [InverseProperty(nameof(LocationTypeAttribute.LocationType))]
    public ICollection<LocationTypeAttribute> Attributes { get => attributes; set => SetProperty(ref attributes, value); }

    public bool CanBeRoot { get => canBeRoot; set => SetProperty(ref canBeRoot, value); }

    [MaxLength(8000)]
    public string? Description { get => description; set => SetProperty(ref description, value); }

    public GeolocationType? GeolocationType { get => geolocationType; set => SetProperty(ref geolocationType, value); }

    public DateTime? LastModified { get => lastModified; set => SetProperty(ref lastModified, value); }

    public string? Name { get => name; set => SetProperty(ref name, value); }


    public void Configure(EntityTypeBuilder<LocationType> entity)
    {
        base.Configure<LocationType>(entity);

        // Stores the geolocation type through a string conversion instead of its numeric value.
        entity.Property(p => p.GeolocationType).HasConversion<string>();
        // Saving a second type with the same name fails on this index.
        entity.HasIndex(p => p.Name).IsUnique();
    }
}

public class LocationTypeAttribute: EavAssociation<LocationAttribute>, IEntityTypeConfiguration<LocationTypeAttribute>
{
    private LocationType? locationType;

    public long? LocationTypeId { get; set; }
    public LocationType? LocationType { get => locationType; set => SetProperty(ref locationType, value); }


    public void Configure(EntityTypeBuilder<LocationTypeAttribute> entity)
    {
        base.Configure(entity);

        entity.HasOne(p => p.Attribute).WithMany().HasForeignKey(p => p.AttributeId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.LocationType).WithMany(p => p.Attributes).HasForeignKey(p => p.LocationTypeId).OnDelete(DeleteBehavior.Cascade);
        // Allows one link per attribute per location type.
        entity.HasIndex(p => new { p.LocationTypeId, p.AttributeId }).IsUnique();
    }
}

/// <summary>
/// A relationship of "``Type`` Allows ``Parent``".
/// </summary>
public class LocationTypeParent: EntityWithId, IHasCompositeKey, IEntityTypeConfiguration<LocationTypeParent>
{
    private LocationType? type;
    private LocationType? parent;

    [Required]
    public long TypeId { get; set; }

    public LocationType? Type { get => type; set => SetProperty(ref type, value); }


    [Required]
    public long ParentId { get; set; }
    public LocationType? Parent
    {
        get => parent;
        set => SetProperty(ref parent, value);
    }


    /// <summary>
    /// Built from the Type and Parent navigations, not from TypeId and ParentId, so both
    /// navigations must be loaded; IncludeCompositeKey adds them to a query.
    /// </summary>
    [NotMapped] public object CompositeKey => UniqueKey.CompositeOf(UniqueKey.Of(this.type), UniqueKey.Of(this.parent));

    public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q) => q.Cast<LocationTypeParent>().Include(it => it.Type).Include(it => it.Parent);

    public void Configure(EntityTypeBuilder<LocationTypeParent> entity)
    {
        base.Configure(entity);

        entity.HasOne(p => p.Type).WithMany(p => p.AllowedParents).HasForeignKey(p => p.TypeId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Parent).WithMany().HasForeignKey(p => p.ParentId).OnDelete(DeleteBehavior.Cascade);
        // Deleting either location type removes the rule, and a type can list the same parent only
        // once.
        entity.HasIndex(p => new { p.TypeId, p.ParentId }).IsUnique();
    }
}
