using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Links a contract to an uploaded form file with a display name. Deleting the contract or the
    /// file metadata deletes this row through the cascades set in Configure.
    /// </summary>
    public class ContractFormTemplate : EntityWithId, IEntityTypeConfiguration<ContractFormTemplate>
    {
        /// <summary>
        /// The id of the Contract this Contract File belongs to
        /// </summary>
        [Required]
        public long ContractId
        {
            get;
            set;
        }

        private Contract contract;
        /// <summary>
        /// The Contract this Contract File belongs to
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
        /// The id of the Filemetadata holding the binary representation of the file
        /// </summary>
        public long? FileMetaDataId
        {
            get;
            set;
        }

        private FileMetaData fileMetaData;
        /// <summary>
        /// The FileMetaData holding the binary representation of the file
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

        private string fileName;
        /// <summary>
        /// The user defined name for the printout
        /// </summary>
        [MaxLength(255)]
        public string FileName
        {
            get { return fileName; }
            set { SetProperty(ref fileName, value); }
        }

        /// <summary>
        /// Base configuration runs first so the mappings from EntityWithId are in place before the
        /// relationships are added.
        /// </summary>
        public void Configure(EntityTypeBuilder<ContractFormTemplate> entity)
        {
            base.Configure(entity);
            entity.HasOne(p => p.Contract)
                .WithMany(p => p.ContractFormTemplates)
                .HasForeignKey(p => p.ContractId)
                .OnDelete(DeleteBehavior.Cascade);

            // WithMany() has no inverse collection, so FileMetaData does not list the templates
            // that use it. FileMetaDataId is nullable, so a template can exist without a file, and
            // the cascade only applies when one is linked.
            entity.HasOne(p => p.FileMetaData)
                .WithMany()
                .HasForeignKey(p => p.FileMetaDataId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
