/*
 * Maps the asset-specific kind of EAV attribute, adding links to contracts and history files on
 * top of the shared attribute mapping. Configure runs the inherited generic mapping first, then
 * declares the one-to-many link to history files.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities
{
    public class AssetAttribute : EavAttribute, IEntityTypeConfiguration<AssetAttribute>
    {
        private ICollection<AssetAttributeContract>? contracts;
        private ICollection<AssetHistoryFile>? historyFiles;
        /// <summary>
        /// Pairs this collection with AssetAttributeContract.Attribute, the same relationship that
        /// AssetAttributeContract.Configure sets up with its foreign key and cascade rule.
        /// </summary>
        [InverseProperty("Attribute")]
        public ICollection<AssetAttributeContract>? Contracts { get => contracts; set => SetProperty(ref contracts, value); }
        public ICollection<AssetHistoryFile>? HistoryFiles { get => historyFiles; set => SetProperty(ref historyFiles, value); }

        public void Configure(EntityTypeBuilder<AssetAttribute> entity)
        {
            Configure<AssetAttribute>(entity);
            // The cast lets the history file's Attribute navigation act as the inverse under this
            // derived type; no foreign key or delete rule is given here.
            entity
                .HasMany(p => p.HistoryFiles)
                .WithOne(p => (AssetAttribute?)p.Attribute);
        }
    }
}
