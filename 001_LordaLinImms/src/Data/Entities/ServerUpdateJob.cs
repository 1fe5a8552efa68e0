/*
 * Persisted server update job with a status, attempt and conflict counters, an error message, a
 * required payload, a strategy and a set of dependencies. Two computed flags classify the status.
 * The configuration stores the enums as names and makes the payload the dependent side of a
 * one-to-one link.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public sealed class ServerUpdateJob: DataEntity, IEntityTypeConfiguration<ServerUpdateJob>
    {

        [Required]
        public string Type { get => _type; set => SetProperty(ref _type, value); }
        public string? Description { get => _description; set => SetProperty(ref _description, value); }
        public DateTime Created { get => _created; set => SetProperty(ref _created, value); }
        public DateTime Updated { get => _updated; set => SetProperty(ref _updated, value); }

        private ServerUpdateStatus _status;

        public ServerUpdateStatus Status { get => _status; set => SetProperty(ref _status, value); }

        private int _attempts;
        private int _conflicts;
        private string? _type;
        private string? _description;
        private DateTime _created;
        private DateTime _updated;

        public int Attempts { get => _attempts; set => SetProperty(ref _attempts, value); }
        public int Conflicts { get => _conflicts; set => SetProperty(ref _conflicts, value); }

        private string? _errorMessage;

        public string? ErrorMessage { get => _errorMessage; set => SetProperty(ref _errorMessage, value); }

        private ISet<ServerUpdateDependency>? _dependencies;

        /// <summary>
        /// Pairs with ServerUpdateDependency.Job, so each dependency row points back to this job
        /// through its JobId.
        /// </summary>
        [InverseProperty(nameof(ServerUpdateDependency.Job))]
        public ISet<ServerUpdateDependency>? Dependencies { get => _dependencies; set => SetProperty(ref _dependencies, value); }

        private ServerUpdatePayload _payload;

        [Required]
        public ServerUpdatePayload Payload { get => _payload; set => SetProperty(ref _payload, value); }

        private ServerUpdateStrategy _strategy;

        public ServerUpdateStrategy Strategy { get => _strategy; set => SetProperty(ref _strategy, value); }

        /// <summary>
        /// True for Queued, Error, Conflict and the three rollback or discard statuses; every other
        /// status yields false.
        /// </summary>
        public bool CanExecute => Status is ServerUpdateStatus.Queued or ServerUpdateStatus.Error
            or ServerUpdateStatus.Conflict or ServerUpdateStatus.Rollback or ServerUpdateStatus.Discard
            or ServerUpdateStatus.DiscardRollback;

        /// <summary>
        /// A strict subset of CanExecute. Rollback, Discard and DiscardRollback return true for
        /// both flags, while Queued, Error and Conflict return true only for CanExecute.
        /// </summary>
        public bool IsPendingCompletion => Status is ServerUpdateStatus.Rollback
            or ServerUpdateStatus.Discard or ServerUpdateStatus.DiscardRollback;

        public void Configure(EntityTypeBuilder<ServerUpdateJob> entity)
        {
            Configure<ServerUpdateJob>(entity);
            entity.Property(p => p.Status).HasConversion<string>();
            entity.Property(p => p.Strategy).HasConversion<string>();
            // The foreign key lives on ServerUpdatePayload.JobId, which makes the payload the
            // dependent side with one payload per job.
            entity.HasOne(p => p.Payload)
               .WithOne(it => it.Job)
               .HasForeignKey<ServerUpdatePayload>(p => p.JobId);
            
        }
    }
}
