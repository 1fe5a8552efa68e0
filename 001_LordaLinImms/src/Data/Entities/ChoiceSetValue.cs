/*
 * Stores one choice that belongs to a ChoiceSet, building on the shared Choice base. The
 * configuration links each value to its set through ChoiceSetId with cascade delete, so deleting a
 * set removes its values.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class ChoiceSetValue : Choice, IEntityTypeConfiguration<ChoiceSetValue>
{
    private ChoiceSet? _choiceSet;

    public long? ChoiceSetId { get; set; }
    public ChoiceSet? ChoiceSet
    {
        get => _choiceSet;
        set => SetProperty(ref _choiceSet, value);
    }

    public void Configure(EntityTypeBuilder<ChoiceSetValue> entity)
    {
        Configure<ChoiceSetValue>(entity);
        entity.HasOne(p => p.ChoiceSet)
            .WithMany(p => p.Values)
            .HasForeignKey(p => p.ChoiceSetId)
            .OnDelete(DeleteBehavior.Cascade);
        // Uuid is not declared here, so it comes from the inherited members.
        entity.HasIndex(p => p.Uuid)
            .IsUnique();
        // Neither composite index is unique, so a set may hold repeated magnitudes or values.
        entity.HasIndex(p =>
            new
            {
                p.ChoiceSetId,
                p.Magnitude
            });
        entity.HasIndex(p =>
            new
            {
                p.ChoiceSetId,
                p.Value
            });
    }
}
