/*
 * Work-form choice set entity; its Configure method is empty, so it adds no EF Core mapping of its
 * own.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;
public class WorkFormChoiceSet : ChoiceSet, IEntityTypeConfiguration<WorkFormChoiceSet> {

    public void Configure(EntityTypeBuilder<WorkFormChoiceSet> entity) {
    }
}
