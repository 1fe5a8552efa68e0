/*
 * Defines a named, described group of choices that Entity Framework Core persists, with a UUID and
 * a collection of ChoiceSetValue rows. Each property setter goes through the inherited
 * SetProperty. The entity configures itself: it applies the base configuration, adds a string
 * discriminator, and requires both the UUID and the discriminator-plus-name pair to be unique.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class ChoiceSet : EntityWithId, IHasUUID, INamed, IDescribed, IEntityTypeConfiguration<ChoiceSet>
{
    private string? _description;
    private string? _name;
    private bool _ordinal;
    private string? _uuid;
    private ICollection<ChoiceSetValue>? _values;

    [MaxLength(8000)]
    public string? Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public string? Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public bool Ordinal
    {
        get => _ordinal;
        set => SetProperty(ref _ordinal, value);
    }

    /// <summary>
    /// Pairing this collection with ChoiceSetValue.ChoiceSet makes EF treat both ends as one
    /// relationship.
    /// </summary>
    [InverseProperty(nameof(ChoiceSetValue.ChoiceSet))]
    public ICollection<ChoiceSetValue>? Values
    {
        get => _values;
        set => SetProperty(ref _values, value);
    }

    [MaxLength(36)]
    public string? Uuid
    {
        get => _uuid;
        set => SetProperty(ref _uuid, value);
    }

    public void Configure(EntityTypeBuilder<ChoiceSet> entity)
    {
        Configure<ChoiceSet>(entity);
        entity.HasDiscriminator<string>(DiscriminatorColumn);
        entity.HasIndex(p => p.Uuid)
            .IsUnique();
        // Because the discriminator is part of the key, two subtypes can share a name, but two
        // rows of the same type cannot.
        entity.HasIndex(DiscriminatorColumn, nameof(Name))
            .IsUnique();
    }
}
