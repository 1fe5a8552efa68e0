using LordaLin.Imms.Client;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data;

/// <summary>
/// Represents a network operation that can be executed with access to both data and network resources.
/// This is the non-generic version that performs actions without returning a result.
/// </summary>
public interface INetworkAction : IDisposable
{
	/// <summary>
	/// Asynchronously executes the network action with the provided data context and client.
	/// </summary>
	/// <param name="dc">The data context providing access to stored data.</param>
	/// <param name="client">The API client for network operations.</param>
	/// <param name="ct">Cancellation token to stop execution if needed.</param>
	/// <returns>A task representing the asynchronous operation.</returns>
	/// <remarks>
	/// Implementations should be idempotent when possible to handle retries.
	/// </remarks>
	Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default);

	/// <summary>
	/// Gets the <see cref="NetworkActionType"/> of this action.
	/// </summary>
	/// <remarks>
	/// Defaults to <see cref="NetworkActionType.Interactive"/>.
	/// </remarks>
	NetworkActionType ActionType => NetworkActionType.Interactive;
}

/// <summary>
/// Represents a network operation that produces a result.
/// </summary>
/// <typeparam name="TResult">The type of the result produced by the network action.</typeparam>
public interface INetworkAction<TResult>
{
	/// <summary>
	/// Asynchronously executes the network action with the provided data context and client.
	/// </summary>
	/// <param name="dc">The data context providing access to stored data.</param>
	/// <param name="client">The API client for network operations.</param>
	/// <param name="ct">Cancellation token to stop execution if needed.</param>
	/// <returns>A task that returns the result of the operation.</returns>
	/// <remarks>
	/// Implementations should be idempotent when possible to handle retries.
	/// </remarks>
	Task<TResult> Execute(DataContext dc, ImmsClient client, CancellationToken ct = default);

	/// <summary>
	/// Gets the <see cref="NetworkActionType"/> of this action.
	/// </summary>
	/// <remarks>
	/// Defaults to <see cref="NetworkActionType.Interactive"/>.
	/// </remarks>
	NetworkActionType ActionType => NetworkActionType.Interactive;
}
