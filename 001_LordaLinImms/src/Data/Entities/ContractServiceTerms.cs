/*
 * Attaches a set of service terms, with the fields it inherits from ServiceTerms, to at most one
 * Contract in a one-to-one relationship that is deleted along with the contract.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    public class ContractServiceTerms : ServiceTerms, IHasContract, IEntityTypeConfiguration<ContractServiceTerms>
    {
        /// <summary>
        /// The Id for the Contract this ServiceTerms belong to
        /// </summary>
        public long? ContractId
        {
            get;
            set;
        }

        private Contract contract;
        /// <summary>
        /// The Contract this ServiceTerms belongs to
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

        public void Configure(EntityTypeBuilder<ContractServiceTerms> entity)
        {
            // The foreign key is given by string through nameof, which resolves to the ContractId
            // property. The unique index below enforces the one-to-one rule in the database, so a
            // contract cannot gain a second terms row.
            entity.HasOne(p => p.Contract)
                .WithOne(p => p.ContractServiceTerms)
                .HasForeignKey<ContractServiceTerms>(nameof(ContractId))
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasIndex(p => p.ContractId).IsUnique();
        }
    }
}
