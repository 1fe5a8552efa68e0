/*
 * Records the answers to a PDF-based work form as a link to a file record plus that file's name.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    public class WorkFormPDFData : WorkFormData<WorkFormPDFRevision>, IEntityTypeConfiguration<WorkFormPDFData>
    {
        public long? FileId { get; set; }
        public FileMetaData File { get => file; set => SetProperty(ref file, value); }
        private FileMetaData file;

        [MaxLength(1000)]
        public string FileName { get => fileName; set => SetProperty(ref fileName, value); }
        private string fileName;


        public void Configure(EntityTypeBuilder<WorkFormPDFData> entity)
        {
            // Applies the base mapping first, then links File through the nullable FileId.
            // WithMany() has no argument, so no navigation leads back from the file record, and
            // deleting that record cascades to this row.
            base.Configure(entity);
            entity.HasOne(p => p.File)
                .WithMany()
                .HasForeignKey(p => p.FileId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
