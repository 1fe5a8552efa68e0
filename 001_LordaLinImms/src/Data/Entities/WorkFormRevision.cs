using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// A revision of a work form
    /// </summary>
    public class WorkFormRevision : EntityWithId, IEntityTypeConfiguration<WorkFormRevision>
    {

        /// <summary>
        /// Indicates whether this form revision can be used for bulk completion
        /// </summary>
        public bool AllowsBulkComplete { get => allowsBulkComplete; set => SetProperty(ref allowsBulkComplete, value); }
        private bool allowsBulkComplete;

        /// <summary>
        /// Indicates whether this form revision allows field service requests to be created
        /// for failing parameters in this form.
        /// </summary>
        public bool AllowsFieldSrCreation { get => allowsFieldSrCreation; set => SetProperty(ref allowsFieldSrCreation, value); }
        private bool allowsFieldSrCreation;

        public string Comment { get => comment; set => SetProperty(ref comment, value); }
        private string comment;

        /// <summary>
        /// Estimated minutes to complete this form
        /// </summary>
        public int Estimate { get => estimate; set => SetProperty(ref estimate, value); }
        private int estimate;

        /// <summary>
        /// The form this revision is for
        /// </summary>
        public long? FormId { get; set; }

        /// <summary>
        /// The form this revision is for
        /// </summary>
        public WorkForm Form { get => form; set => SetProperty(ref form, value); }
        private WorkForm form;

        /// <summary>
        /// Indicates whether form requires a test result
        /// Some forms are considered "key forms" that new assets would default to this form,
        /// for example a Pole Report overhead or TL KF form.  For non key forms,
        /// the completion dialog prompts for a test result.
        /// </summary>
        public bool RequiresFormResult { get => requiresFormResult; set => SetProperty(ref requiresFormResult, value); }
        private bool requiresFormResult;

        /// <summary>
        /// The revision number.  Each time a form is modified and the form has
        /// been completed at least once, a new revision is created
        /// If this number is 0, then the form hasn't been modified yet.
        /// </summary>
        public int Revision { get => revision; set => SetProperty(ref revision, value); }
        private int revision;

        /// <summary>
        /// True indicates this form is "sealed", i.e. adding sections is not allowed.
        /// False indicates sections can still be added.
        /// </summary>
        public bool Sealed { get => _sealed; set => SetProperty(ref _sealed, value); }
        private bool _sealed;

        /// <summary>
        /// The sections in this form.
        /// </summary>
        [InverseProperty(nameof(WorkFormSection.Revision))]
        public ICollection<WorkFormSection> Sections { get => sections; set => SetProperty(ref sections, value); }
        private ICollection<WorkFormSection> sections;

        /// <summary>
        /// Date this form was last updated.
        /// </summary>
        public DateTime? Updated { get => updated; set => SetProperty(ref updated, value); }
        private DateTime? updated;

        /// <summary>
        /// All revision kinds share one table told apart by the discriminator column, which is
        /// indexed because queries filter by kind.
        /// </summary>
        public void Configure(EntityTypeBuilder<WorkFormRevision> entity)
        {
            base.Configure(entity);
            entity.HasDiscriminator<string>(DataEntity.DiscriminatorColumn);
            entity.HasIndex(DataEntity.DiscriminatorColumn);
            // Deleting a form removes all of its revisions, and through them their sections.
            entity.HasOne(p => p.Form)
                .WithMany(p => p.Revisions)
                .HasForeignKey(p => p.FormId)
                .OnDelete(DeleteBehavior.Cascade);
            // A form cannot hold two revisions with the same number, so a new revision must take a
            // number not yet used for that form. Rows with a null FormId are not constrained
            // against each other by most databases.
            entity.HasIndex(p => new { p.FormId, p.Revision }).IsUnique();
        }
    }
}
