using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class DrawingThumbnail : Thumbnail, IEntityTypeConfiguration<DrawingThumbnail>
    {
        private Drawing? thumbnailFor;

        public long? ThumbnailForId { get; set; }
        public Drawing? ThumbnailFor
        {
            get => thumbnailFor;
            set => SetProperty(ref thumbnailFor, value, nameof(ThumbnailFor));
        }

        /// <summary>
        /// Hides the base Configure, so it has to be called through this type for the drawing
        /// relationship and indexes to be set.
        /// </summary>
        public new void Configure(EntityTypeBuilder<DrawingThumbnail> entity)
        {
            base.Configure(entity);
            // Thumbnails are deleted along with the drawing they belong to.
            entity.HasOne(p => p.ThumbnailFor).WithMany().HasForeignKey(p => p.ThumbnailForId).OnDelete(DeleteBehavior.Cascade);

            // A thumbnail will have a FileMetaData and a ParentEntity (the Drawing) and a Height and Width
            //  FileMetaData, ParentEntity are unique (so remove dupes)
            //  ParentEntity, Height, Width must be unique
            entity.HasIndex(p => new { p.FileMetaDataId, p.ThumbnailForId }).IsUnique();
            // Only one thumbnail of each size per drawing, for example two 64 by 64 thumbnails for
            // drawing 9 are rejected.
            entity.HasIndex(p => new { p.ThumbnailForId, p.Width, p.Height }).IsUnique();
        }
    }
}
