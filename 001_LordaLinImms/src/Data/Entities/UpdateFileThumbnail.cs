/*
 * Maps a thumbnail row onto the UpdateFile it illustrates for Entity Framework Core. The shared
 * Thumbnail configuration is applied first, then the link to the owning file, the cascade on
 * delete and two uniqueness rules.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class UpdateFileThumbnail : Thumbnail, IEntityTypeConfiguration<UpdateFileThumbnail>
{

    // Linked to Thumbnails
    public long? ThumbnailForId { get; set; }
    UpdateFile thumbnailFor;
    public UpdateFile ThumbnailFor
    {
        get => thumbnailFor;
        set => SetProperty(ref thumbnailFor, value);
    }


    /// <summary>
    /// Applies Configuration during creation of the database
    /// </summary>
    /// <param name="entity"></param>
    public void Configure(EntityTypeBuilder<UpdateFileThumbnail> entity)
    {
        Configure<UpdateFileThumbnail>(entity);
        // Deleting an UpdateFile deletes its thumbnails with it.
        entity
            .HasOne(p => p.ThumbnailFor)
            .WithMany(p => p.Thumbnails)
            .HasForeignKey(p => p.ThumbnailForId)
            .OnDelete(DeleteBehavior.Cascade);
        // One file metadata record can back at most one thumbnail of a given UpdateFile.
        entity.HasIndex(p =>
            new
            {
                p.FileMetaDataId,
                p.ThumbnailForId
            }).IsUnique();
        // An UpdateFile holds at most one thumbnail per size, so a second 128 by 128 row for the
        // same file is rejected by the database.
        entity.HasIndex(p =>
            new
            {
                p.ThumbnailForId,
                p.Width,
                p.Height
            }).IsUnique();
    }


}
