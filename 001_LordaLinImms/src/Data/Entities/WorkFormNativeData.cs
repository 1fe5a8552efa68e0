/*
 * Holds the answers recorded for one native work form, split by value type into child collections,
 * plus a free-text comment and an optional overall result. There are two families of collections.
 * The Value collections link back through each child's FormData. The Data collections link back
 * through each child's Snapshot, and Configure gives them cascade deletes. GetFormFieldValues
 * reads only the Value family and flattens it into one list of IEavValue, so callers can treat all
 * field answers alike.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    public class WorkFormNativeData : WorkFormData<WorkFormNativeRevision>, IEntityTypeConfiguration<WorkFormNativeData>
    {
        /// <summary>
        /// InverseProperty pairs this collection with FormData on each choice value, so EF Core
        /// maps one relationship instead of inferring a second one; the other Value collections
        /// below follow the same pattern.
        /// </summary>
        [InverseProperty(nameof(WorkFormValueChoice.FormData))]
        public ICollection<WorkFormValueChoice> ChoiceValues { get => choiceValues; set => SetProperty(ref choiceValues, value); }
        private ICollection<WorkFormValueChoice> choiceValues;

        /// <summary>
        /// The 4000-character limit sets the column size and the annotation validation.
        /// </summary>
        [MaxLength(4000)]
        public string Comment { get => comment; set => SetProperty(ref comment, value); }
        private string comment;

        /// <summary>
        /// Data collections pair with Snapshot rather than FormData, and each is also configured in
        /// Configure, which adds cascade delete.
        /// </summary>
        [InverseProperty(nameof(WorkFormDataChoice.Snapshot))]
        public ICollection<WorkFormDataChoice> DataChoiceValues { get => dataChoiceValues; set => SetProperty(ref dataChoiceValues, value); }
        private ICollection<WorkFormDataChoice> dataChoiceValues;

        [InverseProperty(nameof(WorkFormDataDatetime.Snapshot))]
        public ICollection<WorkFormDataDatetime> DataDatetimeValues { get => dataDatetimeValues; set => SetProperty(ref dataDatetimeValues, value); }
        private ICollection<WorkFormDataDatetime> dataDatetimeValues;

        [InverseProperty(nameof(WorkFormDataDouble.Snapshot))]
        public ICollection<WorkFormDataDouble> DataDoubleValues { get => dataDoubleValues; set => SetProperty(ref dataDoubleValues, value); }
        private ICollection<WorkFormDataDouble> dataDoubleValues;

        [InverseProperty(nameof(WorkFormDataFile.Snapshot))]
        public ICollection<WorkFormDataFile> DataFileValues { get => dataFileValues; set => SetProperty(ref dataFileValues, value); }
        private ICollection<WorkFormDataFile> dataFileValues;

        [InverseProperty(nameof(WorkFormDataLong.Snapshot))]
        public ICollection<WorkFormDataLong> DataLongValues { get => dataLongValues; set => SetProperty(ref dataLongValues, value); }
        private ICollection<WorkFormDataLong> dataLongValues;

        [InverseProperty(nameof(WorkFormDataString.Snapshot))]
        public ICollection<WorkFormDataString> DataStringValues { get => dataStringValues; set => SetProperty(ref dataStringValues, value); }
        private ICollection<WorkFormDataString> dataStringValues;

        [InverseProperty(nameof(WorkFormValueDatetime.FormData))]
        public ICollection<WorkFormValueDatetime> DatetimeValues { get => datetimeValues; set => SetProperty(ref datetimeValues, value); }
        private ICollection<WorkFormValueDatetime> datetimeValues;

        [InverseProperty(nameof(WorkFormValueDouble.FormData))]
        public ICollection<WorkFormValueDouble> DoubleValues { get => doubleValues; set => SetProperty(ref doubleValues, value); }
        private ICollection<WorkFormValueDouble> doubleValues;

        [InverseProperty(nameof(WorkFormValueFile.FormData))]
        public ICollection<WorkFormValueFile> FileValues { get => fileValues; set => SetProperty(ref fileValues, value); }
        private ICollection<WorkFormValueFile> fileValues;

        /// <summary>
        /// Nullable, so a snapshot may have no result; Configure stores it in its string form
        /// rather than as a number.
        /// </summary>
        public WorkFormResult? FormResult { get => formResult; set => SetProperty(ref formResult, value); }
        private WorkFormResult? formResult;

        [InverseProperty(nameof(WorkFormValueLong.FormData))]
        public ICollection<WorkFormValueLong> LongValues { get => longValues; set => SetProperty(ref longValues, value); }
        private ICollection<WorkFormValueLong> longValues;

        [InverseProperty(nameof(WorkFormValueString.FormData))]
        public ICollection<WorkFormValueString> StringValues { get => stringValues; set => SetProperty(ref stringValues, value); }
        private ICollection<WorkFormValueString> stringValues;


        /// <summary>
        /// Only the Data collections are configured here; the Value collections rely on their
        /// InverseProperty attributes alone.
        /// </summary>
        public void Configure(EntityTypeBuilder<WorkFormNativeData> entity)
        {
            entity.Property(p => p.FormResult).HasConversion<string>();
            // Snapshot is cast to WorkFormNativeData so the inverse navigation targets this type;
            // deleting a snapshot removes its choice data rows. The five blocks after this one
            // repeat the pattern for each other value type.
            entity.HasMany(p => p.DataChoiceValues)
                .WithOne(p => (WorkFormNativeData)p.Snapshot)
                .HasForeignKey(p => p.SnapshotId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasMany(p => p.DataDatetimeValues)
                .WithOne(p => (WorkFormNativeData)p.Snapshot)
                .HasForeignKey(p => p.SnapshotId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasMany(p => p.DataDoubleValues)
                .WithOne(p => (WorkFormNativeData)p.Snapshot)
                .HasForeignKey(p => p.SnapshotId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasMany(p => p.DataFileValues)
                .WithOne(p => (WorkFormNativeData)p.Snapshot)
                .HasForeignKey(p => p.SnapshotId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasMany(p => p.DataLongValues)
                .WithOne(p => (WorkFormNativeData)p.Snapshot)
                .HasForeignKey(p => p.SnapshotId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasMany(p => p.DataStringValues)
                .WithOne(p => (WorkFormNativeData)p.Snapshot)
                .HasForeignKey(p => p.SnapshotId)
                .OnDelete(DeleteBehavior.Cascade);
        }

        /// <summary>
        /// Builds a new list on each call in a fixed order: choice, datetime, double, file, long,
        /// string. The Data collections and Comment are left out. For example, 2 choice values, 1
        /// file value and 3 string values give 6 entries, or 5 when excludeFiles is true.
        /// </summary>
        public ICollection<IEavValue> GetFormFieldValues(bool excludeFiles = false)
        {
            var vals = new List<IEavValue>();

            // A null collection adds nothing rather than throwing.
            vals.AddRange(ChoiceValues ?? []);
            vals.AddRange(DatetimeValues ?? []);
            vals.AddRange(DoubleValues ?? []);
            if (!excludeFiles)
                vals.AddRange(FileValues ?? []);
            vals.AddRange(LongValues ?? []);
            vals.AddRange(StringValues ?? []);
            // The list is new, so adding to it or removing from it leaves the entity's collections
            // unchanged, though its items are the same objects.
            return vals;
        }
    }
}
