/*
 * Joins a Contract to a Location and can name a default JobNumber for that pair. Each pair may
 * appear only once in the database. CompositeKey is built in memory from the loaded Contract and
 * Location objects, so a query should go through IncludeCompositeKey before CompositeKey is read.
 * Deleting the contract or the location deletes the row, but deleting the default job number only
 * clears it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities
{
    public class ContractLocation : EntityWithId, IHasCompositeKey, IHasContract, IEntityTypeConfiguration<ContractLocation>
    {
        /// <summary>
        /// The id of the Contract this Location belongs to
        /// </summary>
        [Required]
        public long ContractId
        {
            get;
            set;
        }

        private Contract contract;

        /// <summary>
        /// The Contract this Location belongs to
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
        /// The id of the Location
        /// </summary>
        [Required]
        public long LocationId
        {
            get;
            set;
        }

        private Location location;

        /// <summary>
        /// The Location for the Contract
        /// </summary>
        public Location Location
        {
            get
            {
                return location;
            }
            set
            {
                SetProperty(ref location, value);
            }
        }

        /// <summary>
        /// The id of the JobNumber tied to this contract location pair
        /// </summary>
        public long? DefaultJobNumberId
        {
            get;
            set;
        }

        private JobNumber defaultJobNumber;
        /// <summary>
        /// The JobNumber for the Contract
        /// </summary>
        public JobNumber DefaultJobNumber
        {
            get
            {
                return defaultJobNumber;
            }
            set
            {
                SetProperty(ref defaultJobNumber, value);
            }
        }

        /// <summary>
        /// Built from the contract and location fields, not from ContractId and LocationId, so it
        /// reflects whichever navigation objects are loaded. NotMapped keeps it out of the table.
        /// </summary>
        [NotMapped]
        public object CompositeKey => UniqueKey.CompositeOf(UniqueKey.Of(contract), UniqueKey.Of(location));

        /// <summary>
        /// Casts the query to ContractLocation, so it expects a query over rows of this type. It
        /// then eager-loads the two navigations that CompositeKey reads.
        /// </summary>
        public IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q) => q.Cast<ContractLocation>().Include(it => it.Contract).Include(it => it.Location);

        public void Configure(EntityTypeBuilder<ContractLocation> entity)
        {
            base.Configure(entity);
            entity.HasOne(p => p.Contract)
                .WithMany(p => p.Locations)
                .HasForeignKey(p => p.ContractId)
                .OnDelete(DeleteBehavior.Cascade);

            entity.HasOne(p => p.Location)
                .WithMany(p => p.Contracts)
                .HasForeignKey(p => p.LocationId)
                .OnDelete(DeleteBehavior.Cascade);

            // Uses SetNull instead of Cascade: removing a JobNumber keeps the contract-location
            // pair and sets DefaultJobNumberId to null.
            entity.HasOne(p => p.DefaultJobNumber)
                .WithMany(p => p.Locations)
                .HasForeignKey(p => p.DefaultJobNumberId)
                .OnDelete(DeleteBehavior.SetNull);

            // A location can appear only once per contract. For example, while a row with
            // ContractId 5 and LocationId 9 exists, a second row with the same two ids is
            // rejected.
            entity.HasIndex(p => new { p.ContractId, p.LocationId }).IsUnique();
        }
    }
}
