/*
 * Stores one run of an asset-issue job as an EF Core entity: counts of the distinct assets,
 * models, devices, SRs, symptoms and other items it touched, the date range it covered, its
 * elapsed time, and its name, description and job state and type. Each property setter passes its
 * backing field through SetProperty rather than assigning it directly. The Entities collection
 * holds the AssetIssueJobLogEntity rows that point back at this log. Configure first applies the
 * shared Configure<T> setup and then adds the mappings specific to this log.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace LordaLin.Imms.Data.Entities
{
public class AssetIssueJobLog : JobState , IHasUUID , IEntityTypeConfiguration<AssetIssueJobLog>
{
    /// <summary>
    /// EF Core reads and writes these private fields directly when it loads rows by default, so
    /// SetProperty normally runs only when code assigns a property, not during materialization.
    /// </summary>
    public long AssetCountUnique
    {
        get => _assetCountUnique;
        set => SetProperty( ref _assetCountUnique , value );
    }
    public long AssetIssueCreatedCount
    {
        get => _assetIssueCreatedCount;
        set => SetProperty( ref _assetIssueCreatedCount , value );
    }
    public long AssetIssueDeletedCount
    {
        get => _assetIssueDeletedCount;
        set => SetProperty( ref _assetIssueDeletedCount , value );
    }
    public long AssetModelCountUnique
    {
        get => _assetModelCountUnique;
        set => SetProperty( ref _assetModelCountUnique , value );
    }
    public long AssetModelManufacturerCountUnique
    {
        get => _assetModelManufacturerCountUnique;
        set => SetProperty( ref _assetModelManufacturerCountUnique , value );
    }
    public long AssetOwnerCountUnique
    {
        get => _assetOwnerCountUnique;
        set => SetProperty( ref _assetOwnerCountUnique , value );
    }
    public long AssetTypeCountUnique
    {
        get => _assetTypeCountUnique;
        set => SetProperty( ref _assetTypeCountUnique , value );
    }
    /// <summary>
    /// MaxLength sets the size of the column EF creates and is checked by data-annotation
    /// validation, so text longer than 8192 characters needs a schema change.
    /// </summary>
    [MaxLength(8192)]
    public string? Description
    {
        get => _description;
        set => SetProperty( ref _description , value );
    }
    public long DeviceCountUnique
    {
        get => _deviceCountUnique;
        set => SetProperty( ref _deviceCountUnique , value );
    }
    public long DeviceIssueCountTotal
    {
        get => _deviceIssueCountTotal;
        set => SetProperty( ref _deviceIssueCountTotal , value );
    }
    public long DeviceTypeCountUnique
    {
        get => _deviceTypeCountUnique;
        set => SetProperty( ref _deviceTypeCountUnique , value );
    }
    public long ElapsedTimeMilliseconds
    {
        get => _elapsedTimeMilliseconds;
        set => SetProperty( ref _elapsedTimeMilliseconds , value );
    }
    /// <summary>
    /// This is the inverse side of the relationship configured in AssetIssueJobLogEntity. It has
    /// cascade delete, so deleting a log also deletes its entity rows. The collection stays null
    /// unless it is loaded or assigned.
    /// </summary>
    public ICollection<AssetIssueJobLogEntity>? Entities
    {
        get => _entities;
        set => SetProperty( ref _entities , value );
    }
    public AssetIssueJobState? JobState
    {
        get => _jobState;
        set => SetProperty( ref _jobState , value );
    }
    public AssetIssueJobType? JobType
    {
        get => _jobType;
        set => SetProperty( ref _jobType , value );
    }
    /// <summary>
    /// Total number of Locations from OMM record.
    /// </summary>
    [BackingField(nameof(_locationCount))]
    public long LocationCountUnique
    {
        // The field name does not match the property name, so EF convention would not find it on
        // its own. The BackingField attribute above names the field explicitly.
        get => _locationCount;
        set => SetProperty( ref _locationCount , value );
    }
    public string? Name
    {
        get => _name;
        set => SetProperty( ref _name , value );
    }
    public long ProblemCauseCountUnique
    {
        get => _problemCauseCountUnique;
        set => SetProperty( ref _problemCauseCountUnique , value );
    }
    public DateTime? RangeEnd
    {
        get => _rangeEnd;
        set => SetProperty( ref _rangeEnd , value );
    }
    public DateTime? RangeStart
    {
        get => _rangeStart;
        set => SetProperty( ref _rangeStart , value );
    }
    public long ResolutionCountUnique
    {
        get => _resolutionCountUnique;
        set => SetProperty( ref _resolutionCountUnique , value );
    }
    public long SrContractCountUnique
    {
        get => _srContractCountUnique;
        set => SetProperty( ref _srContractCountUnique , value );
    }
    public long SrCountIssues
    {
        get => _srCountIssues;
        set => SetProperty( ref _srCountIssues , value );
    }
    /// <summary>
    /// Total number of SRs from OMM record.
    /// </summary>
    public long SrCountTotal
    {
        get => _srCountTotal;
        set => SetProperty( ref _srCountTotal , value );
    }
    public long SymptomCountUnique
    {
        get => _symptomCountUnique;
        set => SetProperty( ref _symptomCountUnique , value );
    }    
    
    /// <summary>
    /// The unique index added in Configure makes saving a second log with the same Uuid fail at the
    /// database.
    /// </summary>
    [MaxLength( 36 )]
    public string? Uuid
    {
        get => _uuid;
        set => SetProperty( ref _uuid , value );
    }

    /// <summary>
    /// These are the backing fields for the properties above. Each one is read by its getter and
    /// written only through SetProperty in its setter.
    /// </summary>
    private long _assetCountUnique;
    private long _assetIssueCreatedCount;
    private long _assetIssueDeletedCount;
    private long _assetModelCountUnique;
    private long _assetModelManufacturerCountUnique;
    private long _assetOwnerCountUnique;
    private long _assetTypeCountUnique;
    private string? _description;
    private long _deviceCountUnique;
    private long _deviceIssueCountTotal;
    private long _deviceTypeCountUnique;
    private long _elapsedTimeMilliseconds;
    private ICollection<AssetIssueJobLogEntity>? _entities;
    private AssetIssueJobState? _jobState;
    private AssetIssueJobType? _jobType;
    private long _locationCount;
    private string? _name;
    private long _problemCauseCountUnique;
    private DateTime? _rangeEnd;
    private DateTime? _rangeStart;
    private long _resolutionCountUnique;
    private long _srContractCountUnique;
    private long _srCountIssues;
    private long _srCountTotal;
    private long _symptomCountUnique;
    private string? _uuid;

    public void Configure( EntityTypeBuilder<AssetIssueJobLog> entity )
    {
        // This applies the shared configuration first. The fluent calls that follow act on the
        // same builder, so they add to it or refine it.
        this.Configure<AssetIssueJobLog>( entity );
        // Status, JobState and JobType are stored as their string form rather than as numbers.
        // Renaming one of their values therefore changes what is written, and existing rows that
        // hold the old text stop matching it.
        entity.Property( p => p.Status )
            .HasConversion<string>();
        entity.Property( p => p.JobState )
            .HasConversion<string>();
        entity.Property( p => p.JobType )
            .HasConversion<string>();
        entity.HasIndex(p => p.Uuid).IsUnique();
    }
}
}
