/*
 * Runs delegates that need an ImmsClient, optionally with a DataContext too, with or without a
 * result; each overload defaults to an Interactive action and takes an optional cancellation
 * token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Data
{
    public interface INetworkActionExecutor
    {
        Task Run(Func<DataContext, ImmsClient, CancellationToken, Task> action, NetworkActionType actionType = NetworkActionType.Interactive, CancellationToken ct = default);
        /// <summary>
        /// Overloads without a DataContext let a caller work with the client alone.
        /// </summary>
        Task Run(Func<ImmsClient, CancellationToken, Task> action, NetworkActionType actionType = NetworkActionType.Interactive, CancellationToken ct = default);
        Task<TResult> Run<TResult>(Func<DataContext, ImmsClient, CancellationToken, Task<TResult>> action, NetworkActionType actionType = NetworkActionType.Interactive, CancellationToken ct = default);
        Task<TResult> Run<TResult>(Func<ImmsClient, CancellationToken, Task<TResult>> action, NetworkActionType actionType = NetworkActionType.Interactive, CancellationToken ct = default);
    } // INetworkActionExecutor
} // LordaLin.Imms.Data
