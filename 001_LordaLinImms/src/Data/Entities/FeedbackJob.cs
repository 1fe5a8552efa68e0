/*
 * Stores a feedback job with name, description, type, labels, ticket, status, timestamps and
 * attached files, and reports through CanExecute whether it may run. Configure stores Status as
 * its enum name and the file map as one JSON string. It also registers a comparer so that EF can
 * detect changes to that map.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System.Collections.Immutable;
using System.Text.Json;

namespace LordaLin.Imms.Data.Entities
{
    public class FeedbackJob : DataEntity, INamed, IEntityTypeConfiguration<FeedbackJob>
    {

        public DateTime Created
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        [MaxLength(100000)]
        public string? Description
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// Maps file names to raw bytes; the converter below keeps the whole map in a single
        /// column.
        /// </summary>
        public IDictionary<string, byte[]>? Files
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        [MaxLength(1000)]
        public string? Name
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public FeedbackStatus Status
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        [Required]
        public string? Type
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public DateTime Updated
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public string? Ticket
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        [MaxLength(1000)]
        public string? Labels
        {
            get => field;
            set => SetProperty(ref field, value);
        }


        /// <summary>
        /// Relies on enum order: every status at or before Error (Queued, Error) counts as runnable, as the feedback queue reads it, so
        /// reordering FeedbackStatus changes this.
        /// </summary>
        public bool CanExecute
            => Status <= FeedbackStatus.Error;

        public void Configure(EntityTypeBuilder<FeedbackJob> entity)
        {
            Configure<FeedbackJob>(entity);

            // Storing names rather than numbers means renaming a FeedbackStatus member no longer
            // matches existing rows, while reordering members changes only CanExecute.
            entity.Property(p => p.Status)
                .HasConversion<string>();

            entity.Property(p => p.Files)
                .HasConversion<FilesValueConverter, FilesValueComparer>();
        }
    }

    /// <summary>
    /// Serializes the dictionary with default System.Text.Json options, which write each byte array
    /// as a Base64 string, and reads it back as a Dictionary.
    /// </summary>
    public class FilesValueConverter : ValueConverter<IDictionary<string, byte[]>, string>
    {
        public FilesValueConverter() : base(
            v => v == null ? null : JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
            v => v == null ? null : JsonSerializer.Deserialize<Dictionary<string, byte[]>>(v, (JsonSerializerOptions?)null))
        {
        }
    }

    /// <summary>
    /// Tells EF whether the Files map changed. Two maps are equal when both are null, when they are
    /// the same instance, or when their counts match and no pair of the first is missing from the
    /// second. The count check matters: for {a} against {a, b}, Except is empty, yet the counts are
    /// 1 and 2. Hash codes come from the JSON form, with 0 for null, and the snapshot EF keeps is
    /// an immutable copy of the dictionary.
    /// </summary>
    public class FilesValueComparer : ValueComparer<IDictionary<string, byte[]>>
    {
        public FilesValueComparer() : base(
         (c1, c2) => (c1 == null && c2 == null) || (c1 != null && c2 != null && (c1.Equals(c2) || (c1.Count == c2.Count && !c1.Except(c2).Any()))),
         c => c != null ? JsonSerializer.Serialize(c, (JsonSerializerOptions?)null).GetHashCode() : 0,
         c => c != null ? c.ToImmutableDictionary() : null)
        {
        }
    }
}
