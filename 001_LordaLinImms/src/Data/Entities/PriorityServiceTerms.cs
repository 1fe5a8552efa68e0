/*
 * Stores service terms for one priority, inheriting its fields from ServiceTerms. Configure makes
 * PriorityId a unique foreign key, so each priority has at most one terms row, and deleting a
 * priority deletes its terms.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PriorityServiceTerms : ServiceTerms, IEntityTypeConfiguration<PriorityServiceTerms>
{
    private Priority priority;

    public long? PriorityId { get; set; }

    public Priority Priority
    {
        get => priority;
        set => SetProperty(ref priority, value);
    }

    public void Configure(EntityTypeBuilder<PriorityServiceTerms> entity)
    {
        entity.HasIndex(p => p.PriorityId)
            .IsUnique();

        // relationships
        entity.HasOne(p => p.Priority)
            .WithOne(p => p.PriorityServiceTerms)
            .HasForeignKey<PriorityServiceTerms>(p => p.PriorityId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
