using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Printout template for one kind of report. A null ContractId marks a default template that
    /// belongs to no contract.
    /// </summary>
    public class ContractPrintoutTemplate : EntityWithId, INamed, IHasContract, IEntityTypeConfiguration<ContractPrintoutTemplate>
    {
        /// <summary>
        /// The id of the Contract that this ContractPrintoutTemplate might belong to. If this is null it is a default
        /// template created by iMMS.
        /// </summary>
        public long? ContractId
        {
            get;
            set;
        }

        private Contract contract;
        /// <summary>
        /// The Contract that this ContractPrintoutTemplate might belong to.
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

        private ImmsEntity? entity;
        /// <summary>
        /// The type of report this ContractPrintoutTemplate is for
        /// </summary>
        public ImmsEntity? Entity
        {
            get
            {
                return entity;
            }
            set
            {
                SetProperty(ref entity, value);
            }
        }

        /// <summary>
        /// The Id of the FileMetaData that holds the file.
        /// </summary>
        public long? FileMetaDataId
        {
            get;
            set;
        }

        private FileMetaData fileMetaData;
        /// <summary>
        /// The FileMetaData that holds the file.
        /// </summary>
        public FileMetaData FileMetaData
        {
            get
            {
                return fileMetaData;
            }
            set
            {
                SetProperty(ref fileMetaData, value);
            }
        }

        private string name;
        /// <summary>
        /// The user defined name for the printout
        /// </summary>
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public void Configure(EntityTypeBuilder<ContractPrintoutTemplate> entity)
        {
            base.Configure(entity);
            // The enum is stored by name, so renaming a member breaks existing rows. Reordering
            // members does not.
            entity.Property(p => p.Entity).HasConversion<string>();

            entity.HasOne(p => p.Contract)
                .WithMany(p => p.PrintoutTemplates)
                .HasForeignKey(p => p.ContractId)
                .OnDelete(DeleteBehavior.Cascade);

            entity.HasOne(p => p.FileMetaData)
                .WithMany()
                .HasForeignKey(p => p.FileMetaDataId)
                .OnDelete(DeleteBehavior.Cascade);

            // All four columns form the unique key, so the same name may repeat for a different
            // report type or file. Whether null ContractId or null FileMetaDataId values count as
            // equal here depends on the database provider.
            entity.HasIndex(p => new { p.ContractId, p.Entity, p.FileMetaDataId, p.Name }).IsUnique();
        }
    }
}
