/*
 * Joins a Contract to a WorkForm, with each pair allowed at most once. It derives from DataEntity,
 * whereas ContractJobNumber and ContractLocation derive from EntityWithId. This relationship has
 * no navigation on the Contract side, so the links are reached from this set or from
 * WorkForm.Contracts. CompositeKey combines the loaded Contract and WorkForm, and
 * IncludeCompositeKey eager-loads both.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities
{
    public class ContractWorkForm : DataEntity, IHasCompositeKey, IHasContract, IEntityTypeConfiguration<ContractWorkForm>
    {
        /// <summary>
        /// The id of the Contract this WorkForm belongs to
        /// </summary>
        [Required]
        public long ContractId
        {
            get;
            set;
        }

        private Contract contract;
        /// <summary>
        /// The Contract this WorkForm belongs to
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

        /// <summary>
        /// The id of the WorkForm
        /// </summary>
        [Required]
        public long WorkFormId
        {
            get;
            set;
        }

        private WorkForm workForm;
        /// <summary>
        /// The WorkForm for the Contract
        /// </summary>
        public WorkForm WorkForm
        {
            get
            {
                return workForm;
            }
            set
            {
                SetProperty(ref workForm, value);
            }
        }

        /// <summary>
        /// Reads the contract and workForm fields, so it reflects only navigations that have
        /// already been loaded.
        /// </summary>
        [NotMapped]
        public object CompositeKey => UniqueKey.CompositeOf(UniqueKey.Of(contract), UniqueKey.Of(workForm));

        /// <summary>
        /// Expects a query over ContractWorkForm rows, because it casts the query before including
        /// Contract and WorkForm.
        /// </summary>
        public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q) => q.Cast<ContractWorkForm>().Include(it => it.Contract).Include(it => it.WorkForm);

        public void Configure(EntityTypeBuilder<ContractWorkForm> entity)
        {
            base.Configure(entity);
            entity.HasOne(p => p.Contract)
                .WithMany()
                .HasForeignKey(p => p.ContractId)
                .OnDelete(DeleteBehavior.Cascade);

            entity.HasOne(p => p.WorkForm)
                .WithMany(p => p.Contracts)
                .HasForeignKey(p => p.WorkFormId)
                .OnDelete(DeleteBehavior.Cascade);
            // Enforces one row per contract and work form pair. Deleting either side cascades to
            // this row.
            entity.HasIndex(p => new { p.ContractId, p.WorkFormId }).IsUnique();
        }
    }
}
