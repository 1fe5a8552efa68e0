/*
 * Links one subscription to one Contract as an entry in its Contracts collection. Configure adds
 * cascading deletes from both sides and makes each subscription–contract pair unique.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public class SRSubscriptionContract : SRSubscriptionOption, IHasContract,
        IEntityTypeConfiguration<SRSubscriptionContract>
    {
        private Contract _contract;

        public long? ContractId { get; set; }

        public Contract Contract
        {
            get => _contract;
            set => SetProperty(ref _contract, value);
        }

        public void Configure(EntityTypeBuilder<SRSubscriptionContract> entity)
        {
            Configure<SRSubscriptionContract>(entity);

          entity
            .HasOne(p => p.Subscription)
            .WithMany(p => p.Contracts)
            .HasForeignKey(p => p.SubscriptionId)
            .OnDelete(DeleteBehavior.Cascade);

          // Contract has no inverse collection, so WithMany() is empty; deleting a contract
          // deletes these link rows.
          entity
              .HasOne(p => p.Contract)
              .WithMany()
              .HasForeignKey(p => p.ContractId)
              .OnDelete(DeleteBehavior.Cascade);

          // A given contract can be linked to one subscription only once.
          entity
            .HasIndex(p => new { p.SubscriptionId, p.ContractId })
            .IsUnique();
        }
    }
}
