/*
 * Describes one stored file: content type, digest, size, original name, uploader, last-modified
 * time and thumbnail flags. Equality extends the base comparison with a byte-by-byte digest check,
 * and the hash mixes in the digest bytes to match. Configure links the uploader so that deleting
 * the user sets the link to null, and it makes the digest unique. The helper members classify
 * content types and turn a file into a custom field value or an image placeholder.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class FileMetaData : EntityWithId, IHasLastModified, IEntityTypeConfiguration<FileMetaData>, IEquatable<FileMetaData>
    {
        public string? ContentType
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public byte[]? Digest
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public DateTime? LastModified
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        [MaxLength(1592)]
        public string? OriginalName
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public long Size
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public bool ThumbnailGenerationFailed
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public bool ThumbnailSupported
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public long? UserId { get; set; }

        /// <summary>
        /// JsonIgnore drops the User object when this record is serialized to JSON, while UserId is
        /// still written.
        /// </summary>
        [JsonIgnore]
        public User? User
        { 
            get => field;
            set => SetProperty(ref field, value);
        }


        /// <summary>
        /// Both records must first pass the base equality; then two null digests count as equal,
        /// one null digest as unequal, and two arrays are compared element by element.
        /// </summary>
        public bool Equals(FileMetaData? obj)
        {
            if (!base.Equals(obj))
                return false;

            if (obj is null)
                return false;

            // null equals to null
            if (Digest == obj.Digest)
                return true;

            // only one of them is null
            if (Digest is null || obj.Digest is null)
                return false;

            return Digest.SequenceEqual(obj.Digest);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as FileMetaData);
        }
        
        public override int GetHashCode()
        {
            // Hashes the digest bytes, so records that are equal by Equals produce the same hash.
            var hash = new HashCode();
            hash.Add(base.GetHashCode());
            if (Digest is not null)
                hash.AddBytes(Digest);
            return hash.ToHashCode();
        }

        
        public void Configure(EntityTypeBuilder<FileMetaData> entity)
        {
            Configure<FileMetaData>(entity);

            #region Relationship
            entity.HasOne(p => p.User)
                .WithMany()
                .HasForeignKey(p => p.UserId)
                .OnDelete(DeleteBehavior.SetNull);
            #endregion Relationship

            // The unique digest index stops two rows with the same digest from being saved.
            entity.HasIndex(p => p.Digest).IsUnique();
        }


        public bool IsPdf => ContentType == "application/pdf";

        /// <summary>
        /// A null ContentType yields false, and the prefix test is case-sensitive, so "image/png"
        /// matches but "Image/png" does not.
        /// </summary>
        public bool IsImage => ContentType?.StartsWith("image/") == true;

        public bool HasThumbnail => IsImage && ThumbnailSupported && !ThumbnailGenerationFailed;

        /// <summary>
        /// Each call creates a fresh Guid, so two calls for the same file yield values with
        /// different Uuids.
        /// </summary>
        public CustomFieldValue ToCustomFieldValue(CustomField customField) =>
            new CustomFieldValue
            {
                Attribute = customField.TypeAttributeModel.Attribute,
                Uuid = Guid.NewGuid().ToString(),
                FileData = this,
                FileName = OriginalName
            };

        /// <summary>
        /// The ContentType "image/" alone passes IsImage, so the placeholder reports HasThumbnail
        /// as true although it has no digest and a Size of 0.
        /// </summary>
        public static FileMetaData CreateImagePlaceholder(string fileName) =>
            new()
            {
                OriginalName = fileName,
                ContentType = "image/",
                ThumbnailSupported = true,
                ThumbnailGenerationFailed = false
            };
    }
}
