/*
 * Maps drawings, the devices assembled onto them, and drawing categories to the database through
 * EF Core. Drawing holds file, model and audit details. Its links to a category, drawing set, file
 * metadata, location and the creating and updating users each pair a nullable id property with a
 * navigation. Its Configure applies the base setup, stores the file type by name, embeds the
 * designator as an owned type, sets delete behavior per link and adds lookup indexes.
 * DrawingAssembly joins a drawing to a device under a name, with uniqueness enforced per drawing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class Drawing : EntityWithId, IHasUUID, INamed, IDescribed, IHasLastModified, IEntityTypeConfiguration<Drawing>
{
    private bool _AllowSrPlacement;
    private DrawingCategory _Category;
    private DateTime? _Created;
    private User _CreatedBy;
    private string _Description;
    private DrawingDesignator _Designator;
    private ICollection<DrawingDeviceName> _Devices;
    private ICollection<DrawingAssembly> _Assemblies;
    private DrawingSet _DrawingSet;
    private string _ExternalId;
    private string _ExternalName;
    private FileMetaData _FileMetaData;
    private string _FileName;
    private DrawingFileType? _FileType;
    private DateTime? _LastModified;
    private Location _Location;
    private string _ModelName;
    private int? _ModelVersion;
    private DateTime? _ModelVersionDate;
    private string _Name;
    private string _ProjectName;
    private string _PublishingType;
    private string _RemoteFileURL;
    private long _TotalDeviceCount;
    private DateTime? _Updated;
    private User _UpdatedBy;
    private string _Urn;
    private string _Uuid;

    public bool AllowSrPlacement { get => _AllowSrPlacement; set => SetProperty(ref _AllowSrPlacement, value); }
    /// <summary>
    /// Plain auto-property used as the foreign key for Category in Configure, so the link can be
    /// set by id without loading the category.
    /// </summary>
    public long? CategoryId { get; set; }
    public DrawingCategory Category { get => _Category; set => SetProperty(ref _Category, value); }
    public DateTime? Created { get => _Created; set => SetProperty(ref _Created, value); }
    public long? CreatedById { get; set; }
    public User CreatedBy { get => _CreatedBy; set => SetProperty(ref _CreatedBy, value); }
    /// <summary>
    /// Caps the column at 8000 characters.
    /// </summary>
    [MaxLength(8000)]
    public string Description { get => _Description; set => SetProperty(ref _Description, value); }
    public DrawingDesignator Designator { get => _Designator; set => SetProperty(ref _Designator, value); }
    /// <summary>
    /// Names DrawingDeviceName.Drawing as the other end of this collection, so EF Core does not
    /// infer a second, separate relationship.
    /// </summary>
    [InverseProperty("Drawing")]
    public ICollection<DrawingDeviceName> Devices { get => _Devices; set => SetProperty(ref _Devices, value); }
    /// <summary>
    /// Pairs with DrawingAssembly.Drawing; DrawingAssembly.Configure declares the same link through
    /// WithMany(r =&gt; r.Assemblies).
    /// </summary>
    [InverseProperty("Drawing")]
    public ICollection<DrawingAssembly> Assemblies { get => _Assemblies; set => SetProperty(ref _Assemblies, value); }

    public long? DrawingSetId { get; set; }
    public DrawingSet DrawingSet { get => _DrawingSet; set => SetProperty(ref _DrawingSet, value); }
    public string ExternalId { get => _ExternalId; set => SetProperty(ref _ExternalId, value); }
    public string ExternalName { get => _ExternalName; set => SetProperty(ref _ExternalName, value); }
    public long? FileMetaDataId { get; set; }
    public FileMetaData FileMetaData { get => _FileMetaData; set => SetProperty(ref _FileMetaData, value); }
    [MaxLength(1000)]
    public string FileName { get => _FileName; set => SetProperty(ref _FileName, value); }
    public DrawingFileType? FileType { get => _FileType; set => SetProperty(ref _FileType, value); }
    public DateTime? LastModified { get => _LastModified; set => SetProperty(ref _LastModified, value); }
    public long? LocationId { get; set; }
    public Location Location { get => _Location; set => SetProperty(ref _Location, value); }
    public string ModelName { get => _ModelName; set => SetProperty(ref _ModelName, value); }
    public int? ModelVersion { get => _ModelVersion; set => SetProperty(ref _ModelVersion, value); }
    public DateTime? ModelVersionDate { get => _ModelVersionDate; set => SetProperty(ref _ModelVersionDate, value); }
    public string Name { get => _Name; set => SetProperty(ref _Name, value); }
    public string ProjectName { get => _ProjectName; set => SetProperty(ref _ProjectName, value); }
    public string PublishingType { get => _PublishingType; set => SetProperty(ref _PublishingType, value); }
    [MaxLength(2048)]
    public string RemoteFileURL { get => _RemoteFileURL; set => SetProperty(ref _RemoteFileURL, value); }
    public long TotalDeviceCount { get => _TotalDeviceCount; set => SetProperty(ref _TotalDeviceCount, value); }
    public DateTime? Updated { get => _Updated; set => SetProperty(ref _Updated, value); }
    public long? UpdatedById { get; set; }
    public User UpdatedBy { get => _UpdatedBy; set => SetProperty(ref _UpdatedBy, value); }
    public string Urn { get => _Urn; set => SetProperty(ref _Urn, value); }
    /// <summary>
    /// 36 characters fits a UUID in hyphenated text form; Configure adds a unique index on it.
    /// </summary>
    [MaxLength(36)]
    public string Uuid { get => _Uuid; set => SetProperty(ref _Uuid, value); }

    public void Configure(EntityTypeBuilder<Drawing> entity)
    {
        Configure<Drawing>(entity);
        entity.Property(p => p.FileType).HasConversion<string>();
        // The designator is an owned type, stored with the drawing by default rather than as an
        // entity of its own; DrawingDesignator.Configure maps its columns.
        DrawingDesignator.Configure(entity.OwnsOne(p => p.Designator));
        // Deleting a category deletes the drawings that reference it; categories keep no
        // collection of drawings.
        entity
            .HasOne(p => p.Category)
            .WithMany()
            .HasForeignKey(p => p.CategoryId)
            .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
        // Deleting a user keeps the drawing and sets CreatedById to null.
        entity
            .HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        // This is the only link here with an inverse collection, DrawingSet.Drawings; removing a
        // set removes its drawings.
        entity
            .HasOne(p => p.DrawingSet)
            .WithMany(r => r.Drawings)
            .HasForeignKey(p => p.DrawingSetId)
            .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
        // Deleting the file metadata row also deletes the drawing that points at it.
        entity
            .HasOne(p => p.FileMetaData)
            .WithMany()
            .HasForeignKey(p => p.FileMetaDataId)
            .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
        // Removing a location keeps the drawing and leaves LocationId null.
        entity
            .HasOne(p => p.Location)
            .WithMany()
            .HasForeignKey(p => p.LocationId)
            .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);
        entity
            .HasOne(p => p.UpdatedBy)
            .WithMany()
            .HasForeignKey(p => p.UpdatedById)
            .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull);

        // No two drawings may share a Uuid; Name and FileName get non-unique indexes for lookups.
        entity.HasIndex(p => p.Uuid).IsUnique();
        entity.HasIndex(p => p.Name);
        entity.HasIndex(p => p.FileName);
    }

    /// <summary>
    /// Computed on each read from Designator; a missing designator gives false because null never
    /// equals Type1.
    /// </summary>
    public bool IsFloorPlan => Designator?.Type == DrawingNCSEnumsType.Type1;
}

/// <summary>
/// Links one device to one drawing under a name; both foreign keys are nullable.
/// </summary>
public class DrawingAssembly : DataEntity, IEntityTypeConfiguration<DrawingAssembly>
{
    private Drawing _Drawing;
    private Device _Device;
    private string _Name;
    public long? DrawingId { get; set; }
    public Drawing Drawing { get => _Drawing; set => SetProperty(ref _Drawing, value); }
    public long? DeviceId { get; set; }
    public Device Device { get => _Device; set => SetProperty(ref _Device, value); }
    public string Name { get => _Name; set => SetProperty(ref _Name, value); }

    public void Configure(EntityTypeBuilder<DrawingAssembly> entity)
    {
        Configure<DrawingAssembly>(entity);
        // Deleting either the drawing or the device removes the assembly rows that reference it.
        entity
            .HasOne(p => p.Drawing)
            .WithMany(r => r.Assemblies)
            .HasForeignKey(p => p.DrawingId)
            .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
        entity
            .HasOne(p => p.Device)
            .WithMany()
            .HasForeignKey(p => p.DeviceId)
            .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

        // Non-unique index for searching assemblies by name across all drawings.
        entity.HasIndex(p => p.Name);
        // Within one drawing a name may appear only once; the next index likewise lets a device be
        // assembled only once per drawing.
        entity.HasIndex(p => new { p.DrawingId, p.Name }).IsUnique();
        entity.HasIndex(p => new { p.DrawingId, p.DeviceId }).IsUnique();
    }
}

/// <summary>
/// Adds no members; only the shared category configuration is applied.
/// </summary>
public class DrawingCategory : EntityCategory, IEntityTypeConfiguration<DrawingCategory>
{
    public void Configure(EntityTypeBuilder<DrawingCategory> entity)
    {
        Configure<DrawingCategory>(entity);
    }
}
