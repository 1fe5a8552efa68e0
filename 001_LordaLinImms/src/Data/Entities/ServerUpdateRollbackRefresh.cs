/*
 * Record attached to one server update job that names an entity type and sync id, a kind, and a
 * string of protected task sync ids. The job has no navigation back to it.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public sealed class ServerUpdateRollbackRefresh : DataEntity,
        IEntityTypeConfiguration<ServerUpdateRollbackRefresh>
    {
        [Required]
        public long JobId { get; set; }

        private ServerUpdateJob? _job;

        public ServerUpdateJob? Job { get => _job; set => SetProperty(ref _job, value); }

        private string _entityType;

        [Required]
        [MaxLength(256)]
        public string EntityType { get => _entityType; set => SetProperty(ref _entityType, value); }

        private long _entitySyncId;

        [Required]
        public long EntitySyncId { get => _entitySyncId; set => SetProperty(ref _entitySyncId, value); }

        private string _protectedTaskSyncIds;

        [Required]
        [MaxLength(8192)]
        public string ProtectedTaskSyncIds { get => _protectedTaskSyncIds;
            set => SetProperty(ref _protectedTaskSyncIds, value); }

        private string _kind;

        [Required]
        [MaxLength(256)]
        public string Kind { get => _kind; set => SetProperty(ref _kind, value); }

        public void Configure(EntityTypeBuilder<ServerUpdateRollbackRefresh> entity)
        {
            Configure<ServerUpdateRollbackRefresh>(entity);
            // WithOne() with no argument leaves the job without a navigation to this row. Because
            // the link is one-to-one on JobId, EF Core gives JobId a unique index, so a job has at
            // most one such row.
            entity.HasOne(it => it.Job)
                .WithOne()
                .HasForeignKey<ServerUpdateRollbackRefresh>(p => p.JobId);
        }
    }
}
