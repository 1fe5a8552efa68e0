using LordaLin.Imms.Data;
using LordaLin.Imms.ViewModels;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace LordaLin.Imms.Utilities
{
    public sealed class ContainerViewModelRefreshHelper
    {
        private readonly IDataActionExecutor dataActionExecutor;
        private readonly TimeSpan layoutDisplayTimeout;

        public IEnumerable<IDeferredInitializationViewModel>? DeferredInitializationViewModels { get; set; }

        private readonly SemaphoreSlim refreshSemaphore;
        private int pendingRefresh;

        /// <summary>
        /// The loading overlay of each deferred view model is shown for at most two seconds of
        /// its refresh, so the layout shows while a slow load continues.
        /// </summary>
        public ContainerViewModelRefreshHelper(IDataActionExecutor dataActionExecutor)
        {
            this.dataActionExecutor = dataActionExecutor;
            layoutDisplayTimeout = TimeSpan.FromSeconds(2);
            refreshSemaphore = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// Only one refresh runs at a time; calls arriving meanwhile set a flag instead of waiting,
        /// and the running call repeats once per flagged batch.
        /// </summary>
        public async Task RefreshViewModels(CancellationToken ct = default)
        {
            // The request is flagged before the wait, so a holder that releases after this wait
            // failed still sees it.
            Interlocked.Exchange(ref pendingRefresh, 1);
            if (!await refreshSemaphore.WaitAsync(0, ct))
            {
                return;
            }

            try
            {
                Interlocked.Exchange(ref pendingRefresh, 0);
                await RefreshDeferredViewModels(ct);
            }
            finally 
            { 
                refreshSemaphore.Release(); 
            }

            // Reruns while requests arrived during the last pass; if another caller took the
            // semaphore, the flag stays set for it to handle.
            while (Volatile.Read(ref pendingRefresh) == 1)
            {
                if (!await refreshSemaphore.WaitAsync(0, ct))
                {
                    return;
                }

                try
                { 
                    Interlocked.Exchange(ref pendingRefresh, 0);
                    await RefreshDeferredViewModels(ct);
                }
                finally
                { refreshSemaphore.Release(); }
            }
        }

        private async Task RefreshDeferredViewModels(
            CancellationToken ct)
        {
            // Must be set before refreshing, since the null-forgiving access throws otherwise.
            foreach (var vm in DeferredInitializationViewModels!)
            {
                ct.ThrowIfCancellationRequested();
                await RefreshViewModel(vm, ct);
            }
        }

        private async Task RefreshViewModel(
            IDeferredInitializationViewModel vm,
            CancellationToken ct)
        {
            vm.DisplayLoadingOverlay = true;
            try
            {
                var refreshTask = dataActionExecutor.Run(
                    vm.RefreshAsync,
                    ct);

                // The overlay stays up for at most layoutDisplayTimeout; the refresh itself
                // continues and is still awaited.
                var tasks = await Task.WhenAny(
                    refreshTask,
                    Task.Delay(layoutDisplayTimeout, ct));

                // Cancelling the token ends the delay early, which also hides the overlay before
                // the refresh is awaited.
                if (tasks != refreshTask)
                {
                    vm.DisplayLoadingOverlay = false;
                }

                await refreshTask;
            }
            finally
            {
                vm.DisplayLoadingOverlay = false;
            }
        }
    }
}
