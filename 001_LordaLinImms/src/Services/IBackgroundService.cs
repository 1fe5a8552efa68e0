/*
 * Lifecycle of a background service: Start and Stop run asynchronously, and StateChanged reports
 * moves between ServiceState values.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Services
{
    public interface IBackgroundService
    {
        event EventHandler<ServiceStateEventArgs> StateChanged;
        ServiceState State { get; }
        Task Start(CancellationToken ct = default);
        Task Stop(CancellationToken ct = default);
    }
}
