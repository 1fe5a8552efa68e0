using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Abstract shared state for background job runs. Each concrete subclass supplies its own
/// configuration and calls the protected Configure below to pick up the user relationships.
/// </summary>
public abstract class JobState : EntityWithId
{
    /// <summary>
    /// If job is in retry state, represents the retry attempt.
    /// </summary>
    public int? Attempt { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets whether user has requested cancelation (or this job has failed).
    /// </summary>
    public bool? CancelRequested { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the timestamp when cancellation was requested.
    /// </summary>
    public DateTime? CancelRequestedAt { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the user ID that requested cancellation.
    /// </summary>
    public long? CancelRequestedById { get; set; }

    /// <summary>
    /// Gets or sets the user that requested cancellation.
    /// </summary>
    public User? CancelRequestedBy { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the timestamp when the job completed (success or failure).
    /// </summary>
    public DateTime? Completed { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the user ID that created this entry.
    /// </summary>
    public long? CreatedById { get; set; }

    /// <summary>
    /// Gets or sets the timestamp when the entry was created.
    /// </summary>

    public DateTime? Created { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the user that created this entry.
    /// </summary>
    public User? CreatedBy { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the timestamp of the last time this job was updated.
    /// </summary>
    public DateTime? LastUpdated { get; set => SetProperty(ref field, value); }


    /// <summary>
    /// Gets or sets free text for human-readable justification, e.g. SMTP status, error message, etc.
    /// </summary>
    public string? Messages { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets number of individual items processed for this job run.
    /// </summary>
    public int? ProcessedCount { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the timestamp when processing started (null if not started).
    /// </summary>
    public DateTime? Started { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the job's processing state.
    /// </summary>
    public ProcessingStatus? Status { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets the timestamp (when last submitted by this or another user, may have been some time ago)
    /// </summary>
    public DateTime? Submitted { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Gets or sets a value indicating whether the operation is complete.
    /// </summary>
    public bool? Success { get; set => SetProperty(ref field, value); }

    /// <summary>
    /// Generic and protected so a derived type's Configure can apply these mappings to its own
    /// builder type. Deleting a user nulls the cancel-requester and creator references instead of
    /// deleting job history.
    /// </summary>
    protected void Configure<T>(EntityTypeBuilder<T> entity) where T : JobState
    {
        // Applies the EntityWithId mappings before the relationships added here.
        base.Configure(entity);

        // How to handle CancelRequestedBy reference to User (FKs to users table when deleted => SetNull)
        entity.HasOne(p => p.CancelRequestedBy)
            .WithMany()
            .HasForeignKey(p => p.CancelRequestedById)
            .OnDelete(DeleteBehavior.SetNull);

        // How to handle CreatedBy reference to User (FKs to users table when deleted => SetNull)
        entity.HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
