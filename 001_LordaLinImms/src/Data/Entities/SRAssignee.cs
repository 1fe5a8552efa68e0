/*
 * Links a user to an SR record as an assignee and maps that link with EF Core. CompositeKey pairs
 * the ids of the two related entities. IncludeCompositeKey loads both navigations so that key can
 * be built after a query.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class SRAssignee : Assignee, IHasCompositeKey, IEntityTypeConfiguration<SRAssignee>
{
    SR? srValue;

    public long? SrId { get; set; }

    [BackingField(nameof(srValue))]
    public SR? Sr { get => srValue;
        set => SetProperty(ref srValue, value); }

    [NotMapped]
    public object? CompositeKey
    {
        get
        {
            // A missing Sr or User makes the lifted comparison false, so no key is returned. The
            // same happens when either side has an id of zero or less, as with an entity not yet
            // saved.
            if ((Sr?.Id > 0 == false) || (User?.Id > 0 == false))
                return default;

            return UniqueKey.CompositeOf(UniqueKey.Of(Sr), UniqueKey.Of(User));
        }
    }

    public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q)
    {
        return q
            .Cast<SRAssignee>()
            .Include(it => it.Sr)
            .Include(it => it.User);
    }

    public void Configure(EntityTypeBuilder<SRAssignee> entity)
    {
        Configure<SRAssignee>(entity);

        entity.HasOne<SR>(p => p.Sr)
            .WithMany(p => p.Assigned)
            .HasForeignKey(p => p.SrId)
            .OnDelete(DeleteBehavior.Cascade);

        // Allows at most one assignee row for each SR and user pair; a second assignment of the
        // same user fails on insert.
        entity.HasIndex(p => new
        {
            p.SrId,
            p.UserId,
        })
            .IsUnique();
    }
}
