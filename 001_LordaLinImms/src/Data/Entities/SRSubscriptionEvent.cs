/*
 * Links a subscription to an event type held as a plain string rather than a foreign key. No
 * lookup table is involved, so the only cascade comes from the subscription.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities
{
    public class SRSubscriptionEvent : SRSubscriptionOption, 
        IEntityTypeConfiguration<SRSubscriptionEvent>
    {
        private string _eventType;

        public string EventType
        {
            get => _eventType;
            set => SetProperty(ref _eventType, value);
        }

        public void Configure(EntityTypeBuilder<SRSubscriptionEvent> entity)
        {
            Configure<SRSubscriptionEvent>(entity);

          entity
            .HasOne(p => p.Subscription)
            .WithMany(p => p.Events)
            .HasForeignKey(p => p.SubscriptionId)
            .OnDelete(DeleteBehavior.Cascade);

          // The same EventType string can appear only once per subscription; a duplicate fails
          // when saved.
          entity
            .HasIndex(p => new { p.SubscriptionId, p.EventType })
            .IsUnique();
        }
    }
}
