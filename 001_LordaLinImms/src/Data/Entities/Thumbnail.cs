/*
 * Base for thumbnail images, holding the pixel size, a file name and a link to the file's
 * metadata.
 */
namespace LordaLin.Imms.Data.Entities;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public abstract class Thumbnail : EntityWithId
{
    public long? FileMetaDataId { get; set; }
    public FileMetaData? FileMetaData { get => this.fileMetaData; set => this.SetProperty(ref this.fileMetaData, value); }
    private FileMetaData? fileMetaData;
    /// <summary>
    /// The column is capped at 1000 characters.
    /// </summary>
    [MaxLength(1000)]
    public string? FileName { get => this.fileName; set => this.SetProperty(ref this.fileName, value); }
    private string? fileName;
    public int Height { get => this.height; set => this.SetProperty(ref this.height, value); }
    private int height;
    public int Width { get => this.width; set => this.SetProperty(ref this.width, value); }
    private int width;

    /// <summary>
    /// Hides the inherited generic Configure so that derived thumbnails get the base setup plus a
    /// cascading link to FileMetaData; subclasses must call this version for both to apply.
    /// </summary>
    protected new void Configure<T>(EntityTypeBuilder<T> entity) where T : Thumbnail
    {
        base.Configure(entity);

        entity
            .HasOne(p => p.FileMetaData)
            .WithMany()
            .HasForeignKey(p => p.FileMetaDataId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
