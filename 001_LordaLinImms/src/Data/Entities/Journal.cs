using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Represents an entry in a journal, containing details about an action performed along with the author and related
/// metadata.
/// </summary>
/// <remarks>A journal entry captures the specifics of an action, including the time it occurred, the user who
/// performed it, and any additional metadata. This class is a part of a larger data model that supports serialization
/// and data management through Entity Framework Core.</remarks>
[Owned]
public class Journal : DataComponent
{
    /// <summary>
    /// Gets or sets the action performed.
    /// </summary>
    [Required]
    public string? Action { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the finish time of the action, or <see langword="null"/> if the action has not finished.
    /// </summary>
    public DateTime? End { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the date and time when the action started, or <see langword="null"/> if not set.
    /// </summary>
    public DateTime? Start { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the user ID that made the change.
    /// </summary>
    public long? UserId { get; set; }

    /// <summary>
    /// Gets or sets the user associated with the journal entry.
    /// </summary>
    public User? User { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Configures the entity for use in an Entity Framework Core data model.
    /// </summary>
    /// <remarks>This method is typically used to configure the entity type directly, but it can
    /// also be called by another configuration method, such as one for a derived type that contains an
    /// instance of this entity.</remarks>
    /// <typeparam name="TEntity">The type of the entity being configured.</typeparam>
    /// <param name="entity">The entity builder used to configure the <see cref="Journal"/> entity. Cannot be <see langword="null"/>.</param>
    /// <param name="deleteBehavior">The behavior to apply when the entity is deleted. The default is <see
    /// cref="DeleteBehavior.SetNull"/>.</param>
    public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, Journal> entity,
        DeleteBehavior deleteBehavior = DeleteBehavior.SetNull) where TEntity : class
    {
        // How to handle UserId reference to User (FKs to users table when deleted)
        entity.HasOne(p => p.User)
            .WithMany()
            .HasForeignKey(p => p.UserId)
            .OnDelete(deleteBehavior);
    }
}
