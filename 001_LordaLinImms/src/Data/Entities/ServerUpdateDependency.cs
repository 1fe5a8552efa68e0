/*
 * Dependency of a server update job, identified by its type, name and reference. Equality and
 * hashing use only those three values, while the database keeps each combination unique within a
 * job.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public sealed class ServerUpdateDependency : DataEntity, IServerUpdateDependency, IEquatable<IServerUpdateDependency>
        , IEntityTypeConfiguration<ServerUpdateDependency>
    {
        [Required]
        public long JobId { get; set; }

        private ServerUpdateJob? _job;

        public ServerUpdateJob? Job { get => _job; set => SetProperty(ref _job, value); }
        [Required]
        public ServerUpdateDependencyType Type { get => _type; set => SetProperty(ref _type, value); }
        [Required]
        public string Name { get => _name; set => SetProperty(ref _name, value); }
        [Required]
        public string Reference { get => _reference; set => SetProperty(ref _reference, value); }

        public void Configure(EntityTypeBuilder<ServerUpdateDependency> entity)
        {
            Configure<ServerUpdateDependency>(entity);
            entity.Property(p => p.Type).HasConversion<string>();
            // JobId is part of the unique index, so the same type, name and reference may repeat
            // across jobs but not within one job.
            entity.HasIndex(p => new
            {
                p.JobId,
                p.Type,
                p.Name,
                p.Reference
            }).IsUnique();
        }

        private ServerUpdateDependencyType _type;
        private string _name;
        private string _reference;

        /// <summary>
        /// Comparer that treats two nulls as equal and a null and a non-null as different. In every
        /// other case it defers to the first value's Equals, and it hashes null to 0.
        /// </summary>
        private sealed class EqualityComparerImpl : IEqualityComparer<IServerUpdateDependency>
        {
            public bool Equals(IServerUpdateDependency? x, IServerUpdateDependency? y) => ReferenceEquals(x, y) || (x?.Equals((object?)y) ?? false);
            public int GetHashCode(IServerUpdateDependency? obj) => obj?.GetHashCode() ?? 0;
        }

        public static readonly IEqualityComparer<IServerUpdateDependency> EqualityComparer = new EqualityComparerImpl();

        /// <summary>
        /// Ignores JobId and the key, so dependencies of two different jobs with equal type, name
        /// and reference compare equal. A set that uses default equality keeps only one of them.
        /// </summary>
        public bool Equals(IServerUpdateDependency? other) => other is not null && (ReferenceEquals(this, other) || (_type == other.Type && _name == other.Name && _reference == other.Reference));
        public override bool Equals(object? obj) => ReferenceEquals(this, obj) || obj is IServerUpdateDependency d && Equals(d);
        public override int GetHashCode() => HashCode.Combine((int)_type, _name, _reference);
    }
}
