/*
 * Holds a file field, where Value points to a FileMetaData row through ValueId, alongside a file
 * name and a collection of thumbnails. Configure builds on the shared EavValue mapping, adding its
 * own indexed discriminator, the file reference and a unique Uuid.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public abstract class EavFile : EavValue<FileMetaData>
    {
        private string? _fileName;
        private ICollection<EavFileThumbnail> _thumbnails;
        private FileMetaData? _value;

        public string? FileName { get => _fileName; set => SetProperty(ref _fileName, value); }
        /// <summary>
        /// Pairs with EavFileThumbnail.ThumbnailFor, whose mapping cascades deletes of this file to
        /// these thumbnails.
        /// </summary>
        [InverseProperty(nameof(EavFileThumbnail.ThumbnailFor))]
        public ICollection<EavFileThumbnail> Thumbnails { get => _thumbnails; set => SetProperty(ref _thumbnails, value); }
        public long? ValueId { get; set; }
        public override FileMetaData? Value { get => _value; set => SetProperty(ref _value, value); }

        protected void Configure<TEavFile>(EntityTypeBuilder<TEavFile> entity) where TEavFile : EavFile
        {
            Configure<TEavFile, FileMetaData>(entity);
            entity.HasDiscriminator<String>(DiscriminatorColumn);
            entity.HasIndex(DiscriminatorColumn);
            
           
                // Restrict stops a FileMetaData row from being deleted while a file value still
                // refers to it.
                entity.HasOne(p => p.Value).WithMany().HasForeignKey(p => p.ValueId).OnDelete(DeleteBehavior.Restrict);
            entity.HasIndex(p => p.Uuid).IsUnique();
        }
    }
}
