/*
 * Abstract task template with an optional WorkForm reference, mapped after the inherited generic
 * Configure call.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public abstract class FormTaskTemplate : ImmsTaskTemplate, IEntityTypeConfiguration<FormTaskTemplate>
    {
        public long? FormId { get; set; }

        public WorkForm? Form
        {
            get => field;
            set => SetProperty(ref field, value);
        }

 
        public void Configure(EntityTypeBuilder<FormTaskTemplate> entity)
        {
            Configure<FormTaskTemplate>(entity);

            #region Relationship
            // Cascade delete: deleting a WorkForm also deletes every template that references it,
            // and WithMany adds no template collection to WorkForm.
            entity.HasOne(p => p.Form)
                .WithMany()
                .HasForeignKey(p => p.FormId)
                .OnDelete(DeleteBehavior.Cascade);
            #endregion Relationship
        }
    }
}       
