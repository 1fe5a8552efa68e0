/*
 * Holds a priority record for Entity Framework Core: name, description, color, number, an optional
 * enum value and multiplier, and four nullable ints for each of acknowledge, initial response, on
 * site, resolution and metrics 5 to 8, namely real and work, each with a threshold and a warning.
 * Each property setter passes its backing field by ref to the inherited SetProperty. Configure
 * stores the enum as text, ties each priority to an optional contract and indexes the enum with
 * the contract id. The one-to-one link to service terms is keyed on the PriorityServiceTerms side,
 * so this table holds no key for it.
 */
using LordaLin.Imms.Client;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using System;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

public class Priority : EntityWithId, INamed, IDescribed, ICanBeDisabled, IHasContract, IEntityTypeConfiguration<Priority>
{
    /// <summary>
    /// The limit fields come in sets of four per metric, real and work, each with a threshold and a
    /// warning. All are nullable, so a priority can carry no value for any one of them, which is
    /// distinct from a value of 0.
    /// </summary>
    private int? acknowledgeRealThreshold;

    private int? acknowledgeRealWarning;

    private int? acknowledgeWorkThreshold;

    private int? acknowledgeWorkWarning;

    /// <summary>
    /// Color is a plain int, so a new priority holds 0 until it is set.
    /// </summary>
    private int color;

    private Contract contract;

    private string description;

    private bool disabled;

    private int? initialResponseRealThreshold;

    private int? initialResponseRealWarning;

    private int? initialResponseWorkThreshold;

    private int? initialResponseWorkWarning;

    private DateTime? lastModified;

    private int? metric5RealThreshold;

    private int? metric5RealWarning;

    private int? metric5WorkThreshold;

    private int? metric5WorkWarning;

    private int? metric6RealThreshold;

    private int? metric6RealWarning;

    private int? metric6WorkThreshold;

    private int? metric6WorkWarning;

    private int? metric7RealThreshold;

    private int? metric7RealWarning;

    private int? metric7WorkThreshold;

    private int? metric7WorkWarning;

    private int? metric8RealThreshold;

    private int? metric8RealWarning;

    private int? metric8WorkThreshold;

    private int? metric8WorkWarning;

    private int? multiplier;

    private string name;

    private int? onSiteRealThreshold;

    private int? onSiteRealWarning;

    private int? onSiteWorkThreshold;

    private int? onSiteWorkWarning;

    /// <summary>
    /// Nullable, so a priority need not match any enum member. When it is set, Configure stores it
    /// as the member's name.
    /// </summary>
    private PriorityEnum? priorityEnum;

    /// <summary>
    /// Not nullable, unlike most numbers here, so it defaults to 0 when never assigned.
    /// </summary>
    private int priorityNum;

    /// <summary>
    /// One-to-one navigation whose foreign key is PriorityServiceTerms.PriorityId, configured in
    /// that class rather than here.
    /// </summary>
    private PriorityServiceTerms priorityServiceTerms;

    private int? resolutionRealThreshold;

    private int? resolutionRealWarning;

    private int? resolutionWorkThreshold;

    private int? resolutionWorkWarning;

    /// <summary>
    /// Each public property reads its backing field and writes through the inherited SetProperty,
    /// passing the field by ref. Follow the same pattern when adding a property so that it is
    /// handled like the others.
    /// </summary>
    public int? AcknowledgeRealThreshold
    {
        get => acknowledgeRealThreshold;
        set => SetProperty(ref acknowledgeRealThreshold, value);
    }

    public int? AcknowledgeRealWarning
    {
        get => acknowledgeRealWarning;
        set => SetProperty(ref acknowledgeRealWarning, value);
    }

    public int? AcknowledgeWorkThreshold
    {
        get => acknowledgeWorkThreshold;
        set => SetProperty(ref acknowledgeWorkThreshold, value);
    }

    public int? AcknowledgeWorkWarning
    {
        get => acknowledgeWorkWarning;
        set => SetProperty(ref acknowledgeWorkWarning, value);
    }

    public int Color
    {
        get => color;
        set => SetProperty(ref color, value);
    }

    /// <summary>
    /// A plain auto-property with no SetProperty call, unlike the Contract navigation below. It is
    /// nullable, so a priority may belong to no contract; Configure uses it as the foreign key to
    /// Contract.
    /// </summary>
    public long? ContractId { get; set; }

    public Contract Contract
    {
        get => contract;
        set => SetProperty(ref contract, value);
    }

    /// <summary>
    /// EF Core takes MaxLength(8000) as the column size for the stored text.
    /// </summary>
    [MaxLength(8000)]
    public string Description
    {
        get => description;
        set => SetProperty(ref description, value);
    }

    public bool Disabled
    {
        get => disabled;
        set => SetProperty(ref disabled, value);
    }

    public int? InitialResponseRealThreshold
    {
        get => initialResponseRealThreshold;
        set => SetProperty(ref initialResponseRealThreshold, value);
    }

    public int? InitialResponseRealWarning
    {
        get => initialResponseRealWarning;
        set => SetProperty(ref initialResponseRealWarning, value);
    }

    public int? InitialResponseWorkThreshold
    {
        get => initialResponseWorkThreshold;
        set => SetProperty(ref initialResponseWorkThreshold, value);
    }

    public int? InitialResponseWorkWarning
    {
        get => initialResponseWorkWarning;
        set => SetProperty(ref initialResponseWorkWarning, value);
    }

    public DateTime? LastModified
    {
        get => lastModified;
        set => SetProperty(ref lastModified, value);
    }

    public int? Metric5RealThreshold
    {
        get => metric5RealThreshold;
        set => SetProperty(ref metric5RealThreshold, value);
    }

    public int? Metric5RealWarning
    {
        get => metric5RealWarning;
        set => SetProperty(ref metric5RealWarning, value);
    }

    public int? Metric5WorkThreshold
    {
        get => metric5WorkThreshold;
        set => SetProperty(ref metric5WorkThreshold, value);
    }

    public int? Metric5WorkWarning
    {
        get => metric5WorkWarning;
        set => SetProperty(ref metric5WorkWarning, value);
    }

    public int? Metric6RealThreshold
    {
        get => metric6RealThreshold;
        set => SetProperty(ref metric6RealThreshold, value);
    }

    public int? Metric6RealWarning
    {
        get => metric6RealWarning;
        set => SetProperty(ref metric6RealWarning, value);
    }

    public int? Metric6WorkThreshold
    {
        get => metric6WorkThreshold;
        set => SetProperty(ref metric6WorkThreshold, value);
    }

    public int? Metric6WorkWarning
    {
        get => metric6WorkWarning;
        set => SetProperty(ref metric6WorkWarning, value);
    }

    public int? Metric7RealThreshold
    {
        get => metric7RealThreshold;
        set => SetProperty(ref metric7RealThreshold, value);
    }

    public int? Metric7RealWarning
    {
        get => metric7RealWarning;
        set => SetProperty(ref metric7RealWarning, value);
    }

    public int? Metric7WorkThreshold
    {
        get => metric7WorkThreshold;
        set => SetProperty(ref metric7WorkThreshold, value);
    }

    public int? Metric7WorkWarning
    {
        get => metric7WorkWarning;
        set => SetProperty(ref metric7WorkWarning, value);
    }

    public int? Metric8RealThreshold
    {
        get => metric8RealThreshold;
        set => SetProperty(ref metric8RealThreshold, value);
    }

    public int? Metric8RealWarning
    {
        get => metric8RealWarning;
        set => SetProperty(ref metric8RealWarning, value);
    }

    public int? Metric8WorkThreshold
    {
        get => metric8WorkThreshold;
        set => SetProperty(ref metric8WorkThreshold, value);
    }

    public int? Metric8WorkWarning
    {
        get => metric8WorkWarning;
        set => SetProperty(ref metric8WorkWarning, value);
    }

    public int? Multiplier
    {
        get => multiplier;
        set => SetProperty(ref multiplier, value);
    }

    public string Name
    {
        get => name;
        set => SetProperty(ref name, value);
    }

    public int? OnSiteRealThreshold
    {
        get => onSiteRealThreshold;
        set => SetProperty(ref onSiteRealThreshold, value);
    }

    public int? OnSiteRealWarning
    {
        get => onSiteRealWarning;
        set => SetProperty(ref onSiteRealWarning, value);
    }

    public int? OnSiteWorkThreshold
    {
        get => onSiteWorkThreshold;
        set => SetProperty(ref onSiteWorkThreshold, value);
    }

    public int? OnSiteWorkWarning
    {
        get => onSiteWorkWarning;
        set => SetProperty(ref onSiteWorkWarning, value);
    }

    public PriorityEnum? PriorityEnum
    {
        get => priorityEnum;
        set => SetProperty(ref priorityEnum, value);
    }

    public int PriorityNum
    {
        get => priorityNum;
        set => SetProperty(ref priorityNum, value);
    }

    public PriorityServiceTerms PriorityServiceTerms
    {
        get => priorityServiceTerms;

        set => SetProperty(ref priorityServiceTerms, value);
    }

    public int? ResolutionRealThreshold
    {
        get => resolutionRealThreshold;
        set => SetProperty(ref resolutionRealThreshold, value);
    }

    public int? ResolutionRealWarning
    {
        get => resolutionRealWarning;
        set => SetProperty(ref resolutionRealWarning, value);
    }

    public int? ResolutionWorkThreshold
    {
        get => resolutionWorkThreshold;
        set => SetProperty(ref resolutionWorkThreshold, value);
    }

    public int? ResolutionWorkWarning
    {
        get => resolutionWorkWarning;
        set => SetProperty(ref resolutionWorkWarning, value);
    }

    /// <summary>
    /// The inherited mapping is applied first, then the settings below. Because the Contract
    /// relationship uses Cascade, deleting a contract deletes all of its priorities.
    /// </summary>
    public void Configure(EntityTypeBuilder<Priority> entity)
    {
        base.Configure(entity);

        // Stores the enum as its member name in a text column instead of the underlying number.
        // Reordering members therefore leaves existing rows readable, but renaming a member leaves
        // stored rows holding a name that no longer parses.
        entity.Property(p => p.PriorityEnum)
            .HasConversion<string>();

        // relationships
        entity.HasOne(p => p.Contract)
            .WithMany(p => p.Priorities)
            .HasForeignKey(p => p.ContractId)
            .OnDelete(DeleteBehavior.Cascade);

        // A non-unique composite index led by the enum and then the contract id, so several
        // priorities may share both values. Queries filtering on the enum, or on the enum and the
        // contract together, can use it; a filter on the contract id alone cannot use its leading
        // column.
        entity.HasIndex(p => new { p.PriorityEnum, p.ContractId });
    }
}
