/*
 * Task update subtype for PM tasks; it adds no columns and only applies the inherited mapping.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PMTaskUpdate : TaskUpdate, IEntityTypeConfiguration<PMTaskUpdate>
{
	public void Configure(EntityTypeBuilder<PMTaskUpdate> entity)
	{
		Configure<PMTaskUpdate>(entity);
	}
}
