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
    /// A section of a form
    /// </summary>
    public class WorkFormSection : EntityWithId, INamed, IDescribed, IEntityTypeConfiguration<WorkFormSection>
    {
        /// <summary>
        /// The attributes to show for this section
        /// </summary>
        [InverseProperty(nameof(WorkFormAttribute.Section))]
        public ICollection<WorkFormAttribute> Attributes { get => attributes; set => SetProperty(ref attributes, value); }
        private ICollection<WorkFormAttribute> attributes;

        [MaxLength(8000)]
        public string Description { get => description; set => SetProperty(ref description, value); }
        private string description;

        /// <summary>
        /// Device types this section applies to
        /// </summary>
        [InverseProperty(nameof(WorkFormSectionDeviceType.Section))]
        public ICollection<WorkFormSectionDeviceType> DeviceTypes { get => deviceTypes; set => SetProperty(ref deviceTypes, value); }
        private ICollection<WorkFormSectionDeviceType> deviceTypes;

        public DateTime? LastModified { get => lastModified; set => SetProperty(ref lastModified, value); }
        private DateTime? lastModified;

        public SectionPrintLayoutType? Layout { get => layout; set => SetProperty(ref layout, value); }
        private SectionPrintLayoutType? layout;

        public string Name { get => name; set => SetProperty(ref name, value); }
        private string name;

        /// <summary>
        /// Sorts sections among their siblings; uniqueness is not enforced here.
        /// </summary>
        public int OrderNum { get => orderNum; set => SetProperty(ref orderNum, value); }
        private int orderNum;

        /// <summary>
        /// Null for a top-level section.
        /// </summary>
        public long? ParentSectionId { get; set; }

        /// <summary>
        /// Parent of this section, if this is a subsection
        /// </summary>
        public WorkFormSection ParentSection { get => parentSection; set => SetProperty(ref parentSection, value); }
        private WorkFormSection parentSection;

        /// <summary>
        /// Limited to 2000 characters; longer values fail validation or the insert.
        /// </summary>
        [MaxLength(2000)]
        public string PrintConfig { get => printConfig; set => SetProperty(ref printConfig, value); }
        private string printConfig;

        /// <summary>
        /// Revision this section is for
        /// </summary>
        public long? RevisionId { get;  set; }

        /// <summary>
        /// Revision this section is for
        /// </summary>
        public WorkFormRevision Revision { get => revision; set => SetProperty(ref revision, value); }
        private WorkFormRevision revision;

        /// <summary>
        /// Any subsections this section has
        /// </summary>
        [InverseProperty(nameof(ParentSection))]
        public ICollection<WorkFormSection> SubSections { get => subSections; set => SetProperty(ref subSections, value); }
        private ICollection<WorkFormSection> subSections;

        /// <summary>
        /// Condition that must be met to show this section
        /// This means the section will be hidden unless the condition is met,
        /// or revealed until the condition is met.
        /// The condition doesn't affect whether the user must complete this section,
        /// as a check of the form revision will be made if it applies before save is allowed.
        /// </summary>
        [InverseProperty(nameof(WorkFormSectionCondition.Section))]
        public WorkFormSectionCondition Condition { get => condition; set => SetProperty(ref condition, value); }
        private WorkFormSectionCondition condition;

        /// <summary>
        /// Sections form a tree: a subsection is removed with its parent, and every section is
        /// removed with its revision.
        /// </summary>
        public void Configure(EntityTypeBuilder<WorkFormSection> entity)
        {
            base.Configure(entity);
            // Stored as the enum name, so renaming a layout member breaks rows already saved.
            entity.Property(p => p.Layout).HasConversion<string>();
            // A subsection may also carry a RevisionId, which gives two cascade paths to the same
            // row; some databases reject such a schema.
            entity.HasOne(p => p.ParentSection)
                .WithMany(p => p.SubSections)
                .HasForeignKey(p => p.ParentSectionId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(p => p.Revision)
                .WithMany(p => p.Sections)
                .HasForeignKey(p => p.RevisionId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
