using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities;

public class EntityState : EntityWithId, INamed, IDescribed, IHasOrder, IEntityTypeConfiguration<EntityState>
{
    /// <summary>
    /// Holds ARGB packed into an int, so colors with alpha at 0x80 or above are stored as negative
    /// numbers.
    /// </summary>
    private int _color;
    private string? _description;
    private DateTime? _lastModified;
    private ICollection<LogicalState>? _logicals;
    private string? _name;
    private int? _order;
    private ICollection<StateReason>? _reasons;
    private bool _requiresReason;
    private string? _uuid;

    /// <summary>
    /// Gets or sets an ARGB color value represented by an integer.
    /// </summary>
    public int Color
    {
        get => _color;
        set => SetProperty( ref _color, value );
    }

    [MaxLength( 8000 )]
    public string? Description
    {
        get => _description;
        set => SetProperty( ref _description, value );
    }

    /// <summary>
    /// Gets or sets the last date/time this entity was modified.
    /// </summary>
    public DateTime? LastModified
    {
        get => _lastModified;
        set => SetProperty( ref _lastModified, value );
    }

    /// <summary>
    /// Gets or sets the logical states of this state.
    /// </summary>
    [InverseProperty( nameof( LogicalState.State ) )]
    public ICollection<LogicalState>? Logicals
    {
        get => _logicals;
        set => SetProperty( ref _logicals, value );
    }

    public string? Name
    {
        get => _name;
        set => SetProperty( ref _name, value );
    }

    public int? Order
    {
        get => _order;
        set => SetProperty( ref _order, value );
    }

    /// <summary>
    /// Reasons and Logicals are the inverse ends of StateReason.State and LogicalState.State; they
    /// stay null unless loaded or assigned.
    /// </summary>
    [InverseProperty( nameof( StateReason.State ) )]
    public ICollection<StateReason>? Reasons
    {
        get => _reasons;
        set => SetProperty( ref _reasons, value );
    }

    /// <summary>
    /// Gets or sets a value indicating if the state requires a reason to transition away from it.
    /// </summary>
    public bool RequiresReason
    {
        get => _requiresReason;
        set => SetProperty( ref _requiresReason, value );
    }

    /// <summary>
    /// Gets or sets a UUID for this entity.
    /// </summary>
    [MaxLength( 36 )]
    public string? Uuid
    {
        get => _uuid;
        set => SetProperty( ref _uuid, value );
    }

    /// <inheritdoc/>
    public void Configure( Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<EntityState> entity )
    {
        Configure<EntityState>( entity );

        // State subtypes share one table and are told apart by the discriminator column; the
        // second index serves lookups by kind plus id.
        entity.HasDiscriminator<string>( DataEntity.DiscriminatorColumn );

        entity
            .HasIndex( [ DataEntity.DiscriminatorColumn ] );

        entity
            .HasIndex( [ DataEntity.DiscriminatorColumn, "Id" ] );
    }

    /// <summary>
    /// Gets a value indicating whether this state allows a release date.
    /// </summary>
    public virtual bool AllowsReleaseDate => false;

    /// <summary>
    /// Gets a value indicating whether this state requires a release date.
    /// </summary>
    public virtual bool RequiresReleaseDate => false;

    /// <summary>
    /// Returns false for a blank kind, and also when Logicals is null or not loaded, so an unloaded
    /// collection reads as "does not contain".
    /// </summary>
    protected bool ContainsLogical( string kind )
    {
        return !string.IsNullOrWhiteSpace( kind ) && Logicals?.Any( it => it.Kind == kind ) == true;
    }
} // class: EntityState

public class EntityState<TStateReason, TLogicalState> : EntityState
    where TStateReason : StateReason
    where TLogicalState : LogicalState
{
    [NotMapped]
    public IEnumerable<TLogicalState>? LogicalView => Logicals?.Cast<TLogicalState>();

    [NotMapped]
    public IEnumerable<TStateReason>? ReasonView => Reasons?.Cast<TStateReason>();
} // class: EntityState<TStateReason, TLogicalState>
