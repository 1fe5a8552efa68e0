/*
 * Maps a pin with X and Y float coordinates to an optional Drawing, applying the base EntityWithId
 * configuration before its own relationship.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Represents a graphical anchor spot in a document such as a drawing
    /// </summary>
    public class DrawingPin : EntityWithId, IEntityTypeConfiguration<DrawingPin>
    {
        private Drawing? drawing;
        /// <summary>
        /// No unit or range rule applies to the coordinates here, so any float value is accepted.
        /// </summary>
        private float x;
        private float y;

        public long? DrawingId { get; set; }
        public Drawing? Drawing
        {
            get => drawing;
            set => SetProperty(ref drawing, value, nameof(Drawing));
        }

        public float X
        {
            get => x;
            set => SetProperty(ref x, value, nameof(X));
        }

        public float Y
        {
            get => y;
            set => SetProperty(ref y, value, nameof(Y));
        }
        public void Configure(EntityTypeBuilder<DrawingPin> entity)
        {
            base.Configure(entity);
            // WithMany() names no collection, so Drawing has no navigation back to its pins, and
            // deleting the drawing cascades to them.
            entity.HasOne(p => p.Drawing).WithMany().HasForeignKey(p => p.DrawingId).OnDelete(DeleteBehavior.Cascade);
        }
    }
}
