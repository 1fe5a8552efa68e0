/*
 * Runs a delegate against a DataContext, marked Interactive unless NonInteractive is passed, with
 * optional cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Data
{
    public interface IFeedbackActionExecutor
    {
        Task Run(Func<DataContext, CancellationToken, Task> action, NetworkActionType actionType = NetworkActionType.Interactive, CancellationToken ct = default);
    } // IFeedbackActionExecutor
} // LordaLin.Imms.Data
