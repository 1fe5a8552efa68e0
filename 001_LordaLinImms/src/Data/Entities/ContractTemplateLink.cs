/*
 * Links a Contract to another Contract that serves as its template for one ContractSection, and
 * records an inactive flag and a last-applied time. Both ends point to Contract, so Configure sets
 * up two separate relationships to the same table. One is reachable from the owning contract's
 * TemplateLinks collection, and the other has no inverse navigation. A contract can have at most
 * one link per section.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    public class ContractTemplateLink : EntityWithId, IEntityTypeConfiguration<ContractTemplateLink>
    {
        public long? ContractId
        {
            get;
            set;
        }

        private Contract contract;
        /// <summary>
        /// The Contract this ContractTemplateLink belongs to
        /// </summary>
        public Contract Contract
        {
            get
            {
                return contract;
            }
            set
            {
                SetProperty(ref contract, value);
            }
        }
        bool inactive;
        public bool Inactive
        {
            get { return inactive; }
            set { SetProperty(ref inactive, value); }
        }
        DateTime? lastApplied;
        public DateTime? LastApplied
        {
            get { return lastApplied; }
            set { SetProperty(ref lastApplied, value); }
        }
        ContractSection? section;
        public ContractSection? Section
        {
            get { return section; }
            set { SetProperty(ref section, value); }
        }
        public long? TemplateId
        {
            get;
            set;
        }

        private Contract template;
        /// <summary>
        /// The Contract used as the template for this ContractTemplateLink
        /// </summary>
        public Contract Template
        {
            get
            {
                return template;
            }
            set
            {
                SetProperty(ref template, value);
            }
        }

        public void Configure(EntityTypeBuilder<ContractTemplateLink> entity)
        {
            base.Configure(entity);
            // Section is stored by enum name rather than by number, so renaming a ContractSection
            // member changes which stored rows match it.
            entity.Property(p => p.Section).HasConversion<string>();

            entity.HasOne(p => p.Contract)
                .WithMany(p => p.TemplateLinks)
                .HasForeignKey(p => p.ContractId)
                .OnDelete(DeleteBehavior.Cascade);

            // WithMany() is called with no argument, so the template contract has no collection of
            // the links that use it. Deleting the template contract still deletes those links.
            entity.HasOne(p => p.Template)
                .WithMany()
                .HasForeignKey(p => p.TemplateId)
                .OnDelete(DeleteBehavior.Cascade);

            // The index is unique per ContractId and Section. For example, contract 5 cannot have
            // a second link for a section it already links.
            entity.HasIndex(p => new { p.ContractId, p.Section }).IsUnique();
        }
    }
}
