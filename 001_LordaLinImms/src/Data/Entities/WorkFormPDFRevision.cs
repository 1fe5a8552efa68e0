/*
 * Adds to a work form revision the file record that holds its PDF, along with that file's name of
 * at most 1000 characters.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Revision of a work form that points to a PDF file
    /// </summary>
    public class WorkFormPDFRevision : WorkFormRevision, IEntityTypeConfiguration<WorkFormPDFRevision>
    {
        public long? FileMetaDataId { get; set; }
        public FileMetaData FileMetaData { get => fileMetaData; set => SetProperty(ref fileMetaData, value); }
        private FileMetaData fileMetaData;

        [MaxLength(1000)]
        public string FileName { get => fileName; set => SetProperty(ref fileName, value); }
        private string fileName;

        public void Configure(EntityTypeBuilder<WorkFormPDFRevision> entity)
        {
            base.Configure(entity);
            // Links FileMetaData through the nullable FileMetaDataId, with no navigation back.
            // Deleting the file record deletes this revision, and the cascade configured in
            // WorkFormSection then deletes its sections.
            entity.HasOne(p => p.FileMetaData)
                .WithMany()
                .HasForeignKey(p => p.FileMetaDataId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
