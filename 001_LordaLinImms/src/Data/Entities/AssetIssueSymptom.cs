using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities
{
/// <summary>
/// One symptom attached to an asset issue, with copies of the symptom's name and UUID kept so that
/// the record can still be read after the symptom itself is gone.
/// </summary>
public class AssetIssueSymptom : EntityWithId , IHasUUID , IEntityTypeConfiguration<AssetIssueSymptom>
{
    public AssetIssue? AssetIssue
    {
        get => _assetIssue;
        set => SetProperty( ref _assetIssue , value );
    }
    public long? AssetIssueId { get; set; }
    public SymptomSeverity? Severity
    {
        get => _severity;
        set => SetProperty( ref _severity , value );
    }
    /// <summary>
    /// Reference to a Symptom
    /// </summary>
    public long? SymptomId { get; set; }
    /// <summary>
    /// A Symptom entity.
    /// </summary>
    public Symptom? Symptom
    {
        get => _symptom;
        set => SetProperty( ref _symptom , value );
    }
    /// <summary>
    /// Redundant cached value in the event the parent Symptom no longer exists.
    /// </summary>
    public string? SymptomName
    {
        get => _symptomName;
        set => SetProperty( ref _symptomName , value );
    }
    /// <summary>
    /// If the parent symptom has been purged, record when.
    /// </summary>
    public DateTime? SymptomPurgedDate
    {
        get => _symptomPurgedDate;
        set => SetProperty( ref _symptomPurgedDate , value );
    }
    /// <summary>
    /// Redundant cached value in the event the parent Symptom no longer exists.
    /// </summary>
    [MaxLength( 36 )]
    public string? SymptomUUID
    {
        get => _symptomUUID;
        set => SetProperty( ref _symptomUUID , value );
    }
    [MaxLength( 36 )]
    public string? Uuid
    {
        get => _uuid;
        set => SetProperty( ref _uuid , value );
    }

    private string? _uuid;
    private SymptomSeverity? _severity;
    private Symptom? _symptom;
    private string? _symptomName;
    private DateTime? _symptomPurgedDate;
    private string? _symptomUUID;
    private AssetIssue? _assetIssue;

    public void Configure( EntityTypeBuilder<AssetIssueSymptom> entity )
    {
        this.Configure<AssetIssueSymptom>( entity );
        entity.Property( p => p.Severity )
            .HasConversion<string>();
        // Deleting the asset issue also deletes its symptom rows.
        entity.HasOne( p => p.AssetIssue )
            .WithMany( p => p.Symptoms )
            .HasForeignKey( p => p.AssetIssueId )
            .OnDelete( DeleteBehavior.Cascade );
        // Deleting a Symptom cascades to these rows as well, so the cached SymptomName,
        // SymptomUUID and SymptomPurgedDate survive only if the Symptom is purged some other way
        // than a cascading delete.
        entity.HasOne( p => p.Symptom )
            .WithMany()
            .HasForeignKey( p => p.SymptomId )
            .OnDelete( DeleteBehavior.Cascade );
        // A unique index on Uuid, so two rows with the same non-null Uuid are rejected.
        entity.HasIndex( p => p.Uuid ).IsUnique( true );
    }
}
}
