/*
 * Runs delegates given a DataContext and a cancellation token, with or without a result, and
 * exposes starting and finished events; NetworkActionType marks actions Interactive (0) or
 * NonInteractive.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Data
{
    public interface IDataActionExecutor
    {
        event EventHandler<DataActionStartingEventArgs> DataActionStarting;
        event EventHandler<DataActionFinishedEventArgs> DataActionFinished;

        /// <summary>
        /// The compiler fills filePath and lineNumber from the call site when they are omitted, so
        /// callers normally leave them out and implementations learn where each action came from.
        /// </summary>
        Task Run(Func<DataContext, CancellationToken, Task> action, CancellationToken ct = default,
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0);
        Task<TResult> Run<TResult>(Func<DataContext, CancellationToken, Task<TResult>> action, CancellationToken ct = default,
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0);
    } // IDataActionExecutor

    public enum NetworkActionType
    {
        Interactive,
        NonInteractive,
    } // NetworkActionType
} // LordaLin.Imms.Data;
