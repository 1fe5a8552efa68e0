using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Logging;
using System;
using System.Buffers.Text;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Metadata.Ecma335;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data;

/// <summary>
/// Represents a database context for entity framework operations, providing access to entity sets and managing
/// database interactions in a strongly-typed manner.
/// </summary>
/// <remarks>DataContext is the primary class for querying and saving entity data using Entity Framework Core. It
/// manages entity tracking, change notifications, and provides methods for reading from and writing to the underlying
/// database. Instances of this class are not thread-safe; ensure that operations are performed on a single thread or
/// synchronized as needed. Always dispose the context when finished to release database connections and resources.
/// Common usage includes querying entities using LINQ, adding or updating records, and handling database transactions
/// within a unit of work.</remarks>
public sealed partial class DataContext : DbContext
{
    /// <summary>
    /// Gets or sets the callback, if any, that is invoked during disposal of this instance.
    /// </summary>
    /// <remarks>Assign a delegate to this property to perform custom cleanup or logging when the object is
    /// disposed. The delegate is invoked exactly once, after all other disposal actions have completed. If the property
    /// is not set, no action is taken during disposal.</remarks>
    public Action? DisposeAction { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DataContext"/> class using the specified database context
    /// options.
    /// </summary>
    /// <remarks>Use this constructor to configure the DataContext with specific settings, such as database
    /// connection strings, provider options, or other configuration details required for interacting with the underlying
    /// data source. This constructor is typically used when integrating with dependency injection frameworks or when
    /// advanced configuration is needed.</remarks>
    /// <param name="options">The options to be used by the DataContext, specifying how the context should connect to the database and configure
    /// its behavior. Cannot be null.</param>
    public DataContext(DbContextOptions options)
        : base(options)
    {
    }

    /// <summary>
    /// Configures model-wide conventions, applying the <see cref="DateTimeValueConverter"/> to all
    /// <see cref="DateTime"/> and nullable <see cref="DateTime"/> properties.
    /// </summary>
    /// <param name="configurationBuilder">The builder used to configure model-wide conventions. This parameter allows you to apply consistent
    /// settings to properties across the entire model, such as default property types or value comparers.</param>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // Both the nullable and non-nullable forms need registering, because a convention for one
        // does not apply to the other.
        configurationBuilder.Properties<DateTime?>()
           .HaveConversion<DateTimeValueConverter>();

        configurationBuilder.Properties<DateTime>()
            .HaveConversion<DateTimeValueConverter>();
    }

    /// <summary>
    /// Configures the model by applying entity configurations and setting model-wide options.
    /// </summary>
    /// <remarks>Override this method to customize how entities are mapped to the database or to specify model-level
    /// behaviors such as change tracking and property access modes. This method is called by Entity Framework Core
    /// during model construction and should set up all relevant entity configurations.</remarks>
    /// <param name="mb">The builder used to configure the entity model. Apply configurations and set model-level options using this
    /// instance.</param>
    protected override void OnModelCreating(ModelBuilder mb)
    {
        // Field access and notification-based change tracking mean entities must raise change
        // notifications, and EF reads and writes their backing fields rather than the property
        // setters.
        mb.UsePropertyAccessMode(PropertyAccessMode.Field);
        mb.HasChangeTrackingStrategy(ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues);
        var assembly = GetType().Assembly;
        // Only configuration classes whose type is a DataEntity or an FTS_EntityBase are applied.
        // Other configurations in the assembly are ignored.
        mb.ApplyConfigurationsFromAssembly(assembly, type => typeof(DataEntity).IsAssignableFrom(type) || typeof(FTS_EntityBase).IsAssignableFrom(type));
    }

    /// <summary>
    /// Asynchronously saves all changes made in this context to the underlying database, with retry logic for transient
    /// errors.
    /// </summary>
    /// <remarks>If the save operation encounters transient errors, the method will automatically retry the save
    /// operation according to the retry policy. The cancellation token can be used to cancel the operation before it
    /// completes.</remarks>
    /// <param name="acceptAllChangesOnSuccess">true to accept all changes when the save completes successfully; otherwise, false to leave changes in a modified
    /// state.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the save operation.</param>
    /// <returns>A task that represents the asynchronous save operation. The task result contains the number of state entries
    /// written to the database.</returns>
    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken ct = default)
    {
        // The retry wraps the whole base save, so each retry runs a full SaveChanges against the
        // same tracked state.
        return SqliteRetryPolicy.Default.ExecuteAsync(() => base.SaveChangesAsync(acceptAllChangesOnSuccess, ct), ct);
    }

    /// <summary>
    /// Asynchronously releases all resources used by the current instance.
    /// </summary>
    /// <remarks>This method is typically called via 'await using' in asynchronous code to ensure proper cleanup
    /// of unmanaged resources. After calling DisposeAsync, the object should not be used.</remarks>
    /// <returns>A task that represents the asynchronous dispose operation.</returns>
    public override async ValueTask DisposeAsync()
    {
        try
        {
            // Only SQLITE_BUSY (code 5) is logged and swallowed. Other disposal errors still
            // propagate after the finally runs.
            await base.DisposeAsync();
        }
        catch (SqliteException ex) when (ex.SqliteErrorCode == SQLitePCL.raw.SQLITE_BUSY)
        {
            // Disposal can still observe SQLITE_BUSY after application-level retries when another
            // connection owns the database. The SQLite error is logged before the busy exception is
            // swallowed, so disposal contention shows in diagnostics.
            Logging.GetLogger(GetType()).LogError(ex, "[JCX-4254] Failed to release SQLite connection");
        }
        finally
        {
            // If action wasn't context was created on, then action needs to be invoked here
            DisposeAction?.Invoke();
            // The action is cleared so that a second DisposeAsync call does not run it again.
            DisposeAction = null; // Clear action to prevent double invocation if Dispose or DisposeAsync is called multiple times
        }
    }

    /// <summary>
    /// Perform a match highlight
    /// </summary>
    /// <param name="match">Match expression</param>
    /// <param name="column">Target column or -1 for all columns</param>
    /// <param name="open">Tag to apply to the start of a match</param>
    /// <param name="close">Tag to appy to the end of a match</param>
    [DbFunction]
    public static string Highlight(string match, string column, string open, string close)
    {
        // These bodies only exist so EF can translate the calls into SQLite FTS functions inside a
        // query. Calling them directly throws.
        throw new NotImplementedException();
    }

    /// <summary>
    /// Perform a match snippet
    /// </summary>
    /// <param name="match">Match expression</param>
    /// <param name="column">Target column or -1 for all columns</param>
    /// <param name="open">Tag to apply to the start of a match</param>
    /// <param name="close">Tag to apply to the end of a match</param>
    /// <param name="ellipsis">Tag to apply to the start of a snippet</param>
    /// <param name="count">Maximum number of tokens to include</param>
    [DbFunction]
    public static string Snippet(string match, string column, string open, string close, string ellipsis, int count)
    {
        throw new NotImplementedException();
    }
}

/// <summary>
/// This is used only by the EF design-time tools. It points at a relative file in the working
/// directory, not at the app's database.
/// </summary>
public sealed class DataContextDesignTime : IDesignTimeDbContextFactory<DataContext>
{
    public DataContext CreateDbContext(string[] args)
    {
        // local design-time DB used ONLY for migrations
        var options = new DbContextOptionsBuilder<DataContext>()
            .UseSqlite("Data Source=imms.sqlite")
            .Options;
        return new DataContext(options);
    }
}
