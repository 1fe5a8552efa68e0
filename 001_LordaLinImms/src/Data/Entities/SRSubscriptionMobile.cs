/*
 * Maps a row that links one SR to one Person through SrId and PersonId, with at most one row for
 * each pair. The composite key is built from the loaded Sr and Person navigations, not from the Id
 * columns. So IncludeCompositeKey has to be applied to the query before CompositeKey is read.
 */
using LordaLin.Imms.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class SRSubscriptionMobile : EntityWithId, IEntityTypeConfiguration<SRSubscriptionMobile>, IHasCompositeKey
{
    private SR? sr;
    private Person? person;

    [Required]
    public long SrId { get; set; }
    public SR? Sr { get => sr; set => SetProperty(ref sr, value); }

    [Required]
    public long PersonId { get; set; }
    public Person? Person { get => person; set => SetProperty(ref person, value); }

    public void Configure(EntityTypeBuilder<SRSubscriptionMobile> entity)
    {
        base.Configure(entity);
        // With ClientNoAction, deleting an SR leaves these link rows untouched in the context, and
        // the database foreign key decides whether the delete is rejected.
        entity.HasOne(p => p.Sr).WithMany(p => p.PersonNotificationSubscribers).HasForeignKey(p => p.SrId).OnDelete(DeleteBehavior.ClientNoAction);
        entity.HasOne(p => p.Person).WithMany(p => p.SrSubscriptionMobiles).HasForeignKey(p => p.PersonId).OnDelete(DeleteBehavior.ClientNoAction);
        entity.HasIndex(p => new { p.SrId, p.PersonId }).IsUnique();
    }

    [NotMapped]
    public object? CompositeKey => UniqueKey.CompositeOf(UniqueKey.Of(this.sr), UniqueKey.Of(this.person));

    public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q)
    {
        // The Cast expects every element of q to be an SRSubscriptionMobile, so the query passed
        // in must be over this entity's set.
        return q.Cast<SRSubscriptionMobile>().Include(it => it.Sr).Include(it => it.Person);
    }
}
