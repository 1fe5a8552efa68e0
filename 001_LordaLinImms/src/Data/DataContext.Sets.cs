using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LordaLin.Imms.Data;

/// <summary>
/// The entity sets and helpers that callers reach through a <see cref="DataContext"/> instance.
/// Each set is <see cref="DbContext.Set{TEntity}()"/> of its entity, so the model stays the one
/// that the entity configurations build.
/// </summary>
public sealed partial class DataContext
{
    public DbSet<User> Users => Set<User>();

    public DbSet<ImmsTask> ImmsTasks => Set<ImmsTask>();

    public DbSet<TaskSetTemplate> TaskSetTemplates => Set<TaskSetTemplate>();

    public DbSet<TaskTemplate> TaskTemplates => Set<TaskTemplate>();

    public DbSet<Asset> Assets => Set<Asset>();

    public DbSet<EavAttribute> EavAttributes => Set<EavAttribute>();

    public DbSet<DeviceState> DeviceStates => Set<DeviceState>();

    public DbSet<ProductionCell> ProductionCells => Set<ProductionCell>();

    public DbSet<SRCategory> SrCategories => Set<SRCategory>();

    /// <summary>
    /// The queryable set of an entity type known at compile time; the typed form of the
    /// <c>Query(Type)</c> extension.
    /// </summary>
    public IQueryable<TEntity> Query<TEntity>() where TEntity : class => Set<TEntity>();

    /// <summary>
    /// The discriminator filter of an entity type's rows in a raw SQL statement, empty when the
    /// type's table holds no other types.
    /// </summary>
    internal string BuildDiscriminatorPredicate(IEntityType entityType, StoreObjectIdentifier storeObject, string tableReference)
        => DataContextExtensions.BuildDiscriminatorPredicate(entityType, storeObject, tableReference);
}
