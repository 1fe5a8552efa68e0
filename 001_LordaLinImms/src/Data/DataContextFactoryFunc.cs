using System;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data;

/// <summary>
/// Provides a data context factory that creates new instances of <see cref="DataContext"/> using a specified delegate
/// function.
/// </summary>
/// <remarks>Use this class to supply custom logic for constructing <see cref="DataContext"/> instances, such as
/// configuring dependencies or applying contextual settings. This can be useful when integrating with dependency
/// injection containers or customizing the creation process for advanced scenarios.</remarks>
/// <param name="func">A function that returns a new instance of <see cref="DataContext"/>. This function is invoked each time the
/// factory creates a new context. Cannot be null.</param>
public sealed class DataContextFactoryFunc(Func<DataContext> func) : IDataContextFactory
{
    /// <summary>
    /// A null delegate is rejected at construction instead of on the first context request.
    /// </summary>
    private readonly Func<DataContext> func = func ?? throw new ArgumentNullException(nameof(func));

    /// <summary>
    /// Creates a new instance of the <see cref="DataContext"/> class asynchronously.
    /// </summary>
    /// <remarks>Use this method to obtain a new DataContext for database operations in contexts where
    /// asynchronous creation is appropriate, such as web applications or background tasks. Ensure that the DataContext
    /// is disposed when no longer needed to release resources.</remarks>
    /// <param name="ct">A cancellation token that can be used to cancel the operation before completion.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a new instance of the DataContext
    /// class.</returns>
    public Task<DataContext> NewDataContext(CancellationToken ct = default)
    {
        // The delegate runs synchronously on the calling thread, and the token is ignored. An
        // exception it throws escapes directly instead of through a faulted task.
        return Task.FromResult(func());
    }
}
