/*
 * Holds a default notification, optionally tied to a User, with three child collections of event,
 * state and state reason rows. Each collection is matched by InverseProperty to the child's
 * Notification navigation. Each child's own Configure maps the same relation with WithMany naming
 * that collection, so both ends describe one relationship. The child configurations make a
 * notification's deletion cascade to all three child sets, and the mapping here makes deleting the
 * user cascade to the notification.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities;

public class SRDefaultNotification : EntityWithId, IEntityTypeConfiguration<SRDefaultNotification>
{
    private ICollection<SRDefaultNotificationEvent>? _events;
    private ICollection<SRDefaultNotificationStateReason>? _reasons;
    private ICollection<SRDefaultNotificationState>? _states;
    private User? _user;

    /// <summary>
    /// IMMS_SR_default_notification_event
    /// </summary>
    [InverseProperty("Notification")]
    public ICollection<SRDefaultNotificationEvent>? Events
    {
        get { return _events; }
        set { SetProperty(ref _events, value); }
    }
    /// <summary>
    /// IMMS_SR_default_notification_state_reason
    /// </summary>
    [InverseProperty("Notification")]
    public ICollection<SRDefaultNotificationStateReason>? Reasons
    {
        get { return _reasons; }
        set { SetProperty(ref _reasons, value); }
    }
    /// <summary>
    /// IMMS_SR_default_notification_state
    /// </summary>
    [InverseProperty("Notification")]
    public ICollection<SRDefaultNotificationState>? States
    {
        get { return _states; }
        set { SetProperty(ref _states, value); }
    }
    /// <summary>
    /// IMMS_user
    /// </summary>
    public long? UserId { get; set; }
    /// <summary>
    /// IMMS_user
    /// </summary>
    public User? User
    {
        get { return _user; }
        set { SetProperty(ref _user, value); }
    }

    /// <summary>
    /// Configures the entity of type <see cref="SRDefaultNotification"/>.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRDefaultNotification> entity)
    {
        // Only the User relation is mapped here, and the three child collections are configured
        // from the child side.
        Configure<SRDefaultNotification>(entity);

        // Base:
        /* Relations */
        entity.HasOne(p => p.User)
            .WithMany()
            .HasForeignKey(p => p.UserId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
