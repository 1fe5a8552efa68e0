using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Settings for generating request numbers for one contract: the date style, the value pattern,
    /// and a sequence number with its width and start.
    /// </summary>
    public class ContractSRTemplate : EntityWithId, IHasContract, IEntityTypeConfiguration<ContractSRTemplate>
    {
        /// <summary>
        /// The id of the contract this SrTemplate belongs to.
        /// </summary>
        public long? ContractId
        {
            get;
            set;
        }

        private Contract contract;
        /// <summary>
        /// The Contract this SrTemplate belongs to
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

        private DatePatternFormat? datePattern;
        /// <summary>
        /// The preferences for how to include a date in the SR
        /// </summary>
        public DatePatternFormat? DatePattern
        {
            get
            {
                return datePattern;
            }
            set
            {
                SetProperty(ref datePattern, value);
            }
        }

        private int length;

        /// <summary>
        /// length of the Sequence number portion of the generated SR
        /// </summary>
        public int Length
        {
            get
            {
                return length;
            }
            set
            {
                SetProperty(ref length, value);
            }
        }

        private SRTemplatePattern? srPattern;
        /// <summary>
        /// The preferences for the values in an SR
        /// </summary>
        public SRTemplatePattern? SrPattern
        {
            get
            {
                return srPattern;
            }
            set
            {
                SetProperty(ref srPattern, value);
            }
        }

        private int start;
        /// <summary>
        /// The value for the Sequence number portion of the generated SR
        /// </summary>
        public int Start
        {
            get
            {
                return start;
            }
            set
            {
                SetProperty(ref start, value);
            }
        }

        public void Configure(EntityTypeBuilder<ContractSRTemplate> entity)
        {
            base.Configure(entity);
            // Both enums are stored as strings, so enum member names must stay stable.
            entity.Property(p => p.DatePattern).HasConversion<string>();
            entity.Property(p => p.SrPattern).HasConversion<string>();

            // One template per contract. Deleting the contract removes it.
            entity.HasOne(p => p.Contract)
                .WithOne(p => p.SrTemplate)
                .HasForeignKey<ContractSRTemplate>(p => p.ContractId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
