/*
 * Models a link row that joins one Contract to one JobNumber, which gives a many-to-many
 * relationship between the two. Both navigation setters go through the base entity's SetProperty.
 * Configure registers the two foreign keys so that deleting either side also deletes the link row.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities
{
    public class ContractJobNumber : EntityWithId, IEntityTypeConfiguration<ContractJobNumber>
    {
        /// <summary>
        /// The id of the Contract this JobNumber belongs to
        /// </summary>
        [Required]
        public long? ContractId
        {
            get;
            set;
        }

        private Contract contract;

        /// <summary>
        /// The Contract this JobNumber belongs to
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
        /// The id of the JobNumber
        /// </summary>
        [Required]
        public long? JobNumberId
        {
            get;
            set;
        }

        private JobNumber jobNumber;

        /// <summary>
        /// The JobNumber for the Contract
        /// </summary>
        public JobNumber JobNumber
        {
            get
            {
                return jobNumber;
            }
            set
            {
                SetProperty(ref jobNumber, value);
            }
        }

        /// <summary>
        /// Runs the base configuration before adding the two relationships. The inverse collections
        /// are Contract.JobNumbers and JobNumber.Contracts, so both ends list these link rows.
        /// </summary>
        public void Configure(EntityTypeBuilder<ContractJobNumber> entity)
        {
            base.Configure(entity);
            entity.HasOne(p => p.Contract)
                .WithMany(p => p.JobNumbers)
                .HasForeignKey(p => p.ContractId)
                .OnDelete(DeleteBehavior.Cascade);

            // This relationship cascades too, so a link row is deleted along with its JobNumber.
            entity.HasOne(p => p.JobNumber)
                .WithMany(p => p.Contracts)
                .HasForeignKey(p => p.JobNumberId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
