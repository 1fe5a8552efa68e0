/*
 * A Thumbnail tied to one EavFile; deleting that file cascades to its thumbnails.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class EavFileThumbnail : Thumbnail, IEntityTypeConfiguration<EavFileThumbnail>
    {
        private EavFile? _thumbnailFor;

        public long? ThumbnailForId { get; set; }
        public EavFile? ThumbnailFor { get => _thumbnailFor; set => SetProperty(ref _thumbnailFor, value); }

        /// <summary>
        /// Declared new because it hides the base Configure; it runs the generic Thumbnail mapping
        /// before adding its own.
        /// </summary>
        public new void Configure(EntityTypeBuilder<EavFileThumbnail> entity)
        {
            Configure<EavFileThumbnail>(entity);
            entity.HasOne(p => p.ThumbnailFor).WithMany(c => c.Thumbnails).HasForeignKey(p => p.ThumbnailForId).OnDelete(DeleteBehavior.Cascade);
            // The same FileMetaData cannot be attached twice to one file, and each file has at
            // most one thumbnail per size: a second 64x64 thumbnail with the same ThumbnailForId
            // is rejected.
            entity.HasIndex(p => new { p.FileMetaDataId, p.ThumbnailForId }).IsUnique();
            entity.HasIndex(p => new { p.ThumbnailForId, p.Width, p.Height }).IsUnique();
        }
    }
}
