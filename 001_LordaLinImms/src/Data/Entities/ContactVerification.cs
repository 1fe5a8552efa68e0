/*
 * Records one verification of a contact destination, holding the challenge, the attempt count,
 * state, type and last update time. A record can belong to a Person or a PointOfContact through
 * nullable foreign keys. Each link cascades on delete, so deleting either linked owner deletes the
 * verification too. The configuration adds a string discriminator, stores State and Type as text,
 * and requires a unique UUID.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class ContactVerification : EntityWithId, IDescribed, IHasUUID, IEntityTypeConfiguration<ContactVerification>
{
    private string? _challenge;
    /// <summary>
    /// Starts at 0 on a new record; nothing in this type increments or caps it.
    /// </summary>
    private int _challengeAttempts;
    private string? _description;
    private string? _destination;
    private Person? _person;
    private PointOfContact? _poc;
    private ContactState? _state;
    private ContactType? _type;
    private DateTime? _updated;
    private string? _uuid;

    public string? Challenge
    {
        get => _challenge;
        set => SetProperty(ref _challenge, value);
    }

    public int ChallengeAttempts
    {
        get => _challengeAttempts;
        set => SetProperty(ref _challengeAttempts, value);
    }

    /// <summary>
    /// This limit is 8192 characters, while ChoiceSet allows 8000.
    /// </summary>
    [MaxLength(8192)]
    public string? Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public string? Destination
    {
        get => _destination;
        set => SetProperty(ref _destination, value);
    }

    /// <summary>
    /// Both keys are nullable, and this type does not enforce that exactly one of them is set.
    /// </summary>
    public long? PersonId { get; set; }
    public Person? Person
    {
        get => _person;
        set => SetProperty(ref _person, value);
    }

    public long? PocId { get; set; }
    public PointOfContact? Poc
    {
        get => _poc;
        set => SetProperty(ref _poc, value);
    }

    public ContactState? State
    {
        get => _state;
        set => SetProperty(ref _state, value);
    }

    public ContactType? Type
    {
        get => _type;
        set => SetProperty(ref _type, value);
    }

    public DateTime? Updated
    {
        get => _updated;
        set => SetProperty(ref _updated, value);
    }

    [MaxLength(36)]
    public string? Uuid
    {
        get => _uuid;
        set => SetProperty(ref _uuid, value);
    }

    public void Configure(EntityTypeBuilder<ContactVerification> entity)
    {
        Configure<ContactVerification>(entity);
        entity.HasDiscriminator<string>(DiscriminatorColumn);
        // Because the values are stored as text, existing rows depend on the member names staying
        // unchanged.
        entity.Property(p => p.State)
            .HasConversion<string>();
        entity.Property(p => p.Type)
            .HasConversion<string>();
        entity.HasOne(p => p.Person)
            .WithMany(p => p.ContactVerifications)
            .HasForeignKey(p => p.PersonId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Poc)
            .WithMany(p => p.ContactVerifications)
            .HasForeignKey(p => p.PocId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => p.Uuid)
            .IsUnique();
    }
}
