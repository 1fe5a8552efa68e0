/*
 * Links one Contract to one DrawingSet as a join row. Its composite key is built from the two
 * loaded navigations rather than the id columns, so IncludeCompositeKey has to be applied to a
 * query before CompositeKey is read.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Represents the relationship between a Contract and a DrawingSet
    /// </summary>
    public class DrawingSetContract : DataEntity, IHasCompositeKey, IHasContract, 
        IEntityTypeConfiguration<DrawingSetContract>
    {
        private Contract? contract;
        private DrawingSet? drawingSet;

        [Required]
        public long ContractId { get; set; }
        public Contract? Contract
        {
            get => contract;
            set => SetProperty(ref contract, value, nameof(Contract));
        }

        [Required]
        public long DrawingSetId { get; set; }
        public DrawingSet? DrawingSet
        {
            get => drawingSet;
            set => SetProperty(ref drawingSet, value, nameof(DrawingSet));
        }

        /// <summary>
        /// NotMapped keeps this value out of the table, and in the key the drawing set comes first
        /// and the contract second.
        /// </summary>
        [NotMapped]
        public object CompositeKey => UniqueKey.CompositeOf(UniqueKey.Of(drawingSet), UniqueKey.Of(contract));

        /// <summary>
        /// Cast assumes every element of q is a DrawingSetContract, then eagerly loads both
        /// navigations that CompositeKey reads.
        /// </summary>
        public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q)
        {
            return q.Cast<DrawingSetContract>().Include(it => it.DrawingSet).Include(it => it.Contract);
        }

        public void Configure(EntityTypeBuilder<DrawingSetContract> entity)
        {
            base.Configure(entity);
            // Deleting either the contract or the drawing set removes the link row.
            entity.HasOne(p => p.Contract).WithMany().HasForeignKey(p => p.ContractId).OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(p => p.DrawingSet).WithMany(p => p.Contracts).HasForeignKey(p => p.DrawingSetId).OnDelete(DeleteBehavior.Cascade);

            // Prevents linking the same contract to the same set twice.
            entity.HasIndex(p => new { p.DrawingSetId, p.ContractId }).IsUnique();
        }
    }
}
