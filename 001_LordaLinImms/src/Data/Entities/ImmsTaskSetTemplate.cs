/*
 * Adds an optional contract link to a task set template; after the inherited configuration,
 * deleting the contract cascades to delete its templates.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class ImmsTaskSetTemplate : TaskSetTemplate, IHasContract, IEntityTypeConfiguration<ImmsTaskSetTemplate>
    {
        private Contract contract;

        /// <summary>
        /// Nullable, so a template can exist without any contract.
        /// </summary>
        public long? ContractId { get; set; }
        public Contract Contract
        {
            get => contract;
            set => SetProperty(ref contract, value);
        }

        public void Configure(EntityTypeBuilder<ImmsTaskSetTemplate> entity)
        {
            Configure<ImmsTaskSetTemplate>(entity);

            entity.HasOne(p => p.Contract)
                .WithMany()
                .HasForeignKey(p => p.ContractId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
