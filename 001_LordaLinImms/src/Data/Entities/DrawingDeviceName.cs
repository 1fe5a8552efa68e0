/*
 * Records a named device that appears on one Drawing, along with an element name, an external id
 * and a free-text type of up to 8000 characters. Configure applies the base EntityWithId setup
 * first. It then links each row to its Drawing through the Drawing.Devices collection and indexes
 * the name.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities
{
    public partial class DrawingDeviceName : EntityWithId, INamed, IEntityTypeConfiguration<DrawingDeviceName>
    {
        private Drawing? drawing;
        private string? elementName;
        private string? externalId;
        private string? name;
        private string? type;

        public long? DrawingId { get; set; }
        public Drawing? Drawing
        {
            get => drawing;
            set => SetProperty(ref drawing, value, nameof(Drawing));
        }
        public string? ElementName
        {
            get => elementName;
            set => SetProperty(ref elementName, value, nameof(ElementName));
        }
        public string? ExternalId
        {
            get => externalId;
            set => SetProperty(ref externalId, value, nameof(ExternalId));
        }
        public string? Name
        {
            get => name;
            set => SetProperty(ref name, value, nameof(Name));
        }
        [MaxLength(8000)]
        public string? Type
        {
            get => type;
            set => SetProperty(ref type, value, nameof(Type));
        }

        public void Configure(EntityTypeBuilder<DrawingDeviceName> entity)
        {
            base.Configure(entity);
            // Cascade delete removes all of a drawing's device names when the drawing is deleted.
            entity.HasOne(p => p.Drawing).WithMany(p => p.Devices).HasForeignKey(p => p.DrawingId).OnDelete(DeleteBehavior.Cascade);
            entity.HasIndex(p => p.Name);

            // Because the pair is unique, a name appears at most once per drawing, and the
            // database rejects a second row with the same DrawingId and Name.
            entity.HasIndex(p => new { p.DrawingId, p.Name }).IsUnique();
        }
    }
}
