/*
 * Abstract Task subclass whose EF configuration consists solely of the inherited generic Configure
 * call.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public abstract class FormTask : Task, IEntityTypeConfiguration<FormTask>
    {
        public void Configure(EntityTypeBuilder<FormTask> entity)
        {
            Configure<FormTask>(entity);
        }
    }
}
