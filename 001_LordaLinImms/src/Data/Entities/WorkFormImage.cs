/*
 * Records an image attached to a work form revision: its stored file, a file name of at most 1000
 * characters, an image type, and who created and last updated it, with their timestamps. Configure
 * stores Type as a string column and wires four optional foreign keys. Deleting the file metadata
 * deletes the image, while deleting the revision or either user only clears that link.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class WorkFormImage: EntityWithId, IHasLastModified, IEntityTypeConfiguration<WorkFormImage> {
    DateTime? created;
    public DateTime? Created { get => created; set => SetProperty(ref created, value); }
    public long? CreatedById { get; set; }
    User? createdBy;
    public User? CreatedBy { get => createdBy; set => SetProperty(ref createdBy, value); }
    public long? FileId { get; set; }
    FileMetaData? file;
    public FileMetaData? File { get => file; set => SetProperty(ref file, value); }
    string? fileName;
    [MaxLength(1000)]
    public string? FileName { get => fileName; set => SetProperty(ref fileName, value); }
    DateTime? lastModified;
    public DateTime? LastModified { get => lastModified; set => SetProperty(ref lastModified, value); }
    public long? RevisionId { get; set; }
    WorkFormRevision? revision;
    public WorkFormRevision? Revision { get => revision; set => SetProperty(ref revision, value); }
    WorkFormImageType? type;
    public WorkFormImageType? Type { get => type; set => SetProperty(ref type, value); }
    DateTime? updated;
    public DateTime? Updated { get => updated; set => SetProperty(ref updated, value); }
    public long? UpdatedById { get; set; }
    User? updatedBy;
    public User? UpdatedBy { get => updatedBy; set => SetProperty(ref updatedBy, value); }

    public void Configure(EntityTypeBuilder<WorkFormImage> entity) {
        Configure<WorkFormImage>(entity);
        // The type is saved as text via a string conversion, so stored values follow how
        // WorkFormImageType converts to and from strings.
        entity.Property(p => p.Type).HasConversion<string>();
        entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(DeleteBehavior.SetNull);
        // Only this link cascades; after the revision is deleted the image row stays with a null
        // RevisionId.
        entity.HasOne(p => p.File).WithMany().HasForeignKey(p => p.FileId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Revision).WithMany().HasForeignKey(p => p.RevisionId).OnDelete(DeleteBehavior.SetNull);
        entity.HasOne(p => p.UpdatedBy).WithMany().HasForeignKey(p => p.UpdatedById).OnDelete(DeleteBehavior.SetNull);
    }
}
