/*
 * Links one AssetIssueJobLog to one item it processed. The item is identified by a nullable id
 * (Entity) and an AssetIssueJobEntityType. CompositeKey combines the parent log's key with that
 * id-and-type pair. IncludeCompositeKey makes sure the parent is loaded so that this key can be
 * built. Configure sets a cascading foreign key to the log and a unique index over the log id,
 * entity and type.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities
{
public class AssetIssueJobLogEntity : DataEntity , IHasCompositeKey,  IEntityTypeConfiguration<AssetIssueJobLogEntity>
{
    /// <summary>
    /// Part of the composite key of the 'parent' object
    /// </summary>
    public long? AssetIssueJobLogId { get; set; }
    public AssetIssueJobLog? AssetIssueJobLog
    {
        get => _assetIssueJobLog;
        set => SetProperty( ref _assetIssueJobLog , value );
    }
    /// <summary>
    /// Part of the composite key of the 'child' object
    /// </summary>
    public long? Entity
    {
        get => _entity;
        set => SetProperty( ref _entity , value );
    }
    /// <summary>
    /// Part of the composite key of the 'child' object
    /// </summary>
    public AssetIssueJobEntityType? EntityType
    {
        get => _entityType;
        set => SetProperty( ref _entityType , value );
    }

    /// <summary>
    /// NotMapped keeps this computed key out of the table. It reads the _assetIssueJobLog
    /// navigation rather than AssetIssueJobLogId, so it depends on the parent being loaded.
    /// </summary>
    [NotMapped]
    public object? CompositeKey => UniqueKey.CompositeOf(
        UniqueKey.Of( _assetIssueJobLog ) ,
        UniqueKey.CompositeOf( _entity , _entityType )
    );

    private AssetIssueJobLog? _assetIssueJobLog;
    private long? _entity;
    private AssetIssueJobEntityType? _entityType;

    /// <summary>
    /// The query is cast to this type and the parent log is eager-loaded, because CompositeKey
    /// needs it. Enumerating the query throws if it yields anything other than
    /// AssetIssueJobLogEntity.
    /// </summary>
    public IQueryable<DataEntity> IncludeCompositeKey( IQueryable<DataEntity> q ) =>
        q.Cast<AssetIssueJobLogEntity>().Include( it => it.AssetIssueJobLog );
   
    public void Configure( EntityTypeBuilder<AssetIssueJobLogEntity> entity )
    {
        this.Configure<AssetIssueJobLogEntity>( entity );
        entity.Property( p => p.EntityType )
            .HasConversion<string>();
        entity.HasOne( p => p.AssetIssueJobLog )
            .WithMany( p => p.Entities )
            .HasForeignKey( p => p.AssetIssueJobLogId )
            .OnDelete( DeleteBehavior.Cascade );
        // This unique index stops the same entity id and type from being recorded twice under one
        // log.
        entity.HasIndex( p => new
            {
                AssetIssueJobLogId = p.AssetIssueJobLogId ,
                Entity = p.Entity ,
                EntityType = p.EntityType ,
            } )
            .IsUnique( true );

    }
}
}
