/*
 * Attaches a stored file to an entity update, with its name, a UUID, its file metadata and any
 * thumbnails made from it. Deleting the update or the metadata cascades to the file row, and the
 * UUID is unique across all files.
 */
namespace LordaLin.Imms.Data.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class UpdateFile : EntityWithId, IHasUUID, IEntityTypeConfiguration<UpdateFile>
{
    [MaxLength(1000)]
    public string? FileName { get => this.fileName; set => this.SetProperty(ref this.fileName, value); }
    private string? fileName;
    public long? MetaDataId { get; set; }
    public FileMetaData? MetaData { get => this.metaData; set => this.SetProperty(ref this.metaData, value); }
    private FileMetaData? metaData;
    /// <summary>
    /// Thumbnails are found through UpdateFileThumbnail.ThumbnailFor and are not configured in this
    /// method.
    /// </summary>
    [InverseProperty(nameof(UpdateFileThumbnail.ThumbnailFor))]
    public ICollection<UpdateFileThumbnail>? Thumbnails { get => this.thumbnails; set => this.SetProperty(ref this.thumbnails, value); }
    private ICollection<UpdateFileThumbnail>? thumbnails;
    public long? UpdateId { get; set; }
    public EntityUpdate? Update { get => this.update; set => this.SetProperty(ref this.update, value); }
    private EntityUpdate? update;
    /// <summary>
    /// A length of 36 characters fits a UUID in its hyphenated text form.
    /// </summary>
    [MaxLength(36)]
    public string? Uuid { get => this.uuid; set => this.SetProperty(ref this.uuid, value); }
    private string? uuid;

    public void Configure(EntityTypeBuilder<UpdateFile> entity)
    {
        this.Configure<UpdateFile>(entity);

        entity
            .HasOne(p => p.MetaData)
            .WithMany()
            .HasForeignKey(p => p.MetaDataId)
            .OnDelete(DeleteBehavior.Cascade);

        entity
            .HasOne(p => p.Update)
            .WithMany(p => p.Files)
            .HasForeignKey(p => p.UpdateId)
            .OnDelete(DeleteBehavior.Cascade);

        // The UUID index is unique, but the column is nullable, so how several null UUIDs are
        // treated depends on the database provider.
        entity
            .HasIndex(p => p.Uuid)
            .IsUnique();

        // These plain indexes speed lookups of files by metadata and by update.
        entity
            .HasIndex(p => p.MetaDataId);

        entity
            .HasIndex(p => p.UpdateId);
    }
}
