/*
 * Attaches one event string to a default notification. Event is a plain nullable string with no
 * conversion or length limit here, and NotificationId is nullable, so a row may exist with neither
 * set. The relation fills the notification's Events collection and cascades, so these rows are
 * deleted along with their notification.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities;

public class SRDefaultNotificationEvent : EntityWithId, IEntityTypeConfiguration<SRDefaultNotificationEvent>
{
    private string? _event;
    private SRDefaultNotification? _notification;

    /// <summary>
    /// EntityEventType
    /// </summary>
    public string? Event
    {
        get { return _event; }
        set { SetProperty(ref _event, value); }
    }
    /// <summary>
    /// IMMS_SR_default_notification
    /// </summary>
    public long? NotificationId { get; set; }
    /// <summary>
    /// IMMS_SR_default_notification
    /// </summary>
    public SRDefaultNotification? Notification
    {
        get { return _notification; }
        set { SetProperty(ref _notification, value); }
    }

    /// <summary>
    /// Configures the entity of type <see cref="SRDefaultNotificationEvent"/>.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRDefaultNotificationEvent> entity)
    {
        // Runs the inherited generic setup before the relation is mapped.
        Configure<SRDefaultNotificationEvent>(entity);

        // Base:
        /* Relations */
        entity.HasOne(p => p.Notification)
            .WithMany(p => p!.Events)
            .HasForeignKey(p => p.NotificationId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
