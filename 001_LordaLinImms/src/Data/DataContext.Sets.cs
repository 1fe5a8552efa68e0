using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LordaLin.Imms.Data;

/// <summary>
/// The entity sets and helpers that callers reach through a <see cref="DataContext"/> instance.
/// EF Core names a root entity's table after a DbSet property, so the sets are plain queries and
/// every table keeps its entity's name, the one the import handlers write; ImmsTasks, whose
/// callers need a DbSet, is of a derived type that shares its root's table.
/// </summary>
public sealed partial class DataContext
{
    public IQueryable<User> Users => Set<User>();

    public DbSet<ImmsTask> ImmsTasks => Set<ImmsTask>();

    public IQueryable<TaskSetTemplate> TaskSetTemplates => Set<TaskSetTemplate>();

    public IQueryable<TaskTemplate> TaskTemplates => Set<TaskTemplate>();

    public IQueryable<Asset> Assets => Set<Asset>();

    public IQueryable<Device> Devices => Set<Device>();

    public IQueryable<EavAttribute> EavAttributes => Set<EavAttribute>();

    public IQueryable<DeviceState> DeviceStates => Set<DeviceState>();

    public IQueryable<ProductionCell> ProductionCells => Set<ProductionCell>();

    public IQueryable<ProductionCellPerson> UserProductionCells => Set<ProductionCellPerson>();

    public IQueryable<SRCategory> SrCategories => Set<SRCategory>();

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
