/*
 * Adds a person to a subscription's Subscribers list, with one row for each subscription and
 * person.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class SRSubscriptionPerson : SRSubscriptionOption, IEntityTypeConfiguration<SRSubscriptionPerson>
{
    private Person? person;

    public long? PersonId { get; set; }
    public Person? Person { get => person; set => SetProperty(ref person, value); }

    public void Configure(EntityTypeBuilder<SRSubscriptionPerson> entity)
    {
        base.Configure(entity);
        entity.HasOne(p => p.Subscription).WithMany(p => p.Subscribers).HasForeignKey(p => p.SubscriptionId).OnDelete(DeleteBehavior.ClientNoAction);
        // WithMany() with no argument gives Person no collection back to these rows, so they are
        // reached only from the subscription side.
        entity.HasOne(p => p.Person).WithMany().HasForeignKey(p => p.PersonId).OnDelete(DeleteBehavior.ClientNoAction);
        // This index rejects a second row for the same subscription and person.
        entity.HasIndex(p => new { p.SubscriptionId, p.PersonId }).IsUnique();
    }
}
