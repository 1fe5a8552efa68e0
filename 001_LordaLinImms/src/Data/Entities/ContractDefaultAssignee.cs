/*
 * Links one user, through the Assignee base, to a contract as a default assignee, and maps that
 * link into Contract.DefaultAssignees.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities
{
    public class ContractDefaultAssignee : Assignee,
        Microsoft.EntityFrameworkCore.IEntityTypeConfiguration<ContractDefaultAssignee>
    {
        #region FIELDS
        private Contract? contract;
        #endregion

        #region PROPERTIES
        public long? ContractId { get; set; }
        public Contract? Contract { get => contract; set => SetProperty(ref contract, value); }
        #endregion

        #region METHODS
        public void Configure(EntityTypeBuilder<ContractDefaultAssignee> entity)
        {
            Configure<ContractDefaultAssignee>(entity);

            // Cascade means deleting a contract also deletes its default-assignee rows.
            entity.HasOne(p => p.Contract)
                .WithMany(p => p.DefaultAssignees)
                .HasForeignKey(p => p.ContractId)
                .OnDelete(DeleteBehavior.Cascade);

            // UserId comes from Assignee. The composite unique index stops the same user being
            // listed twice for one contract.
            entity.HasIndex(p => new { p.ContractId, p.UserId }).IsUnique();
        }
        #endregion
    }
}
