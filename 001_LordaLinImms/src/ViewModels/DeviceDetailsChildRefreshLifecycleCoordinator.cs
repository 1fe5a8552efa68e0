/*
 * Serializes child refreshes through a one-slot semaphore and coalesces calls by generation.
 * RunAsync captures the current generation, gains admission, publishes a cancellation source
 * linked to the dispose token, runs the refresh and releases admission in its finally block. Reset
 * and Dispose bump the generation and cancel the published source, so the running refresh is
 * superseded and stale callers drop out. Within one generation, a call returns without running
 * while another call of that generation holds the semaphore, and at most one caller per generation
 * waits for it. Shared fields are read and written under stateLock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels {
    /// <summary>Ensures exactly one initial or refresh retains the shared child-refresh semaphore.</summary>
    internal sealed class DeviceDetailsChildRefreshLifecycleCoordinator : IDisposable {
        private readonly SemaphoreSlim refreshSemaphore = new(1, 1);
        private readonly Lock stateLock = new();
        private CancellationTokenSource? refreshCancellationTokenSource;
        /// <summary>
        /// Incremented by Reset and Dispose; a call whose captured value no longer matches is stale
        /// and is turned away at each check.
        /// </summary>
        private int generation;
        /// <summary>
        /// Generation of the call holding refreshSemaphore, or null once it is released; lets a
        /// same-generation caller see that a refresh is already running.
        /// </summary>
        private int? semaphoreOwnerGeneration;
        /// <summary>
        /// Generation that already has a caller waiting on refreshSemaphore, so further callers of
        /// that generation return instead of queuing.
        /// </summary>
        private int? pendingSkipGeneration;
        private bool disposed;

        public async Task RunAsync(CancellationToken disposeToken, Func<CancellationToken, Task> refresh) {
            ArgumentNullException.ThrowIfNull(refresh);
            int operationGeneration;
            using (stateLock.EnterScope()) {
                if (disposed) {
                    return;
                }
                operationGeneration = generation;
            }

            // False means stale, disposed or coalesced into another call of this generation; a
            // cancelled wait throws from here, before the try block, so no release is attempted.
            if (!await AcquireRefreshAdmissionAsync(operationGeneration, disposeToken)) {
                return;
            }

            CancellationTokenSource? linkedCancellationTokenSource = null;
            try {
                linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(disposeToken);
                using (stateLock.EnterScope()) {
                    // Reset may have run during the wait; returning here still goes through
                    // finally, which releases admission.
                    if (disposed || generation != operationGeneration) {
                        return;
                    }
                    refreshCancellationTokenSource = linkedCancellationTokenSource;
                }

                // Reset takes this source out of the field before cancelling it, which the catch
                // filter checks to swallow that cancellation; cancellation from disposeToken, or
                // while still current, propagates.
                await refresh(linkedCancellationTokenSource.Token);
            } catch (OperationCanceledException) when (!disposeToken.IsCancellationRequested && !IsCurrentRefresh(linkedCancellationTokenSource)) {
                // A reset superseded this refresh.
            } finally {
                using (stateLock.EnterScope()) {
                    // Only clear the field if Reset has not already taken it; the source is
                    // disposed either way.
                    if (ReferenceEquals(refreshCancellationTokenSource, linkedCancellationTokenSource)) {
                        refreshCancellationTokenSource = null;
                    }
                }

                linkedCancellationTokenSource?.Dispose();
                ReleaseRefreshAdmission();
            }
        }

        public void Reset() {
            CancellationTokenSource? cancellationTokenSource;
            using (stateLock.EnterScope()) {
                // Example: a generation 0 refresh A is running; Reset makes it 1 and cancels A;
                // call C sees owner 0, sets pending to 1 and waits; a second generation 1 call
                // returns at once; when A releases, C acquires and runs.
                ++generation;
                pendingSkipGeneration = null;
                cancellationTokenSource = TakeCurrentRefreshLocked();
            }

            // Cancelling after leaving the lock keeps token callbacks, which Cancel runs
            // synchronously, from running while stateLock is held.
            Cancel(cancellationTokenSource);
        }

        public void Dispose() {
            CancellationTokenSource? cancellationTokenSource;
            using (stateLock.EnterScope()) {
                if (disposed) {
                    return;
                }
                disposed = true;
                // Bumping the generation makes in-flight callers fail their stale checks.
                ++generation;
                pendingSkipGeneration = null;
                cancellationTokenSource = TakeCurrentRefreshLocked();
            }

            Cancel(cancellationTokenSource);
        }

        private bool IsCurrentRefresh(CancellationTokenSource? cancellationTokenSource) {
            using (stateLock.EnterScope()) {
                return ReferenceEquals(refreshCancellationTokenSource, cancellationTokenSource);
            }
        }

        private async Task<bool> AcquireRefreshAdmissionAsync(int operationGeneration, CancellationToken cancellationToken) {
            bool shouldWait;
            using (stateLock.EnterScope()) {
                if (disposed || generation != operationGeneration) {
                    return false;
                }
                // Zero-timeout try inside the lock, so acquiring and recording the owner
                // generation happen together.
                if (refreshSemaphore.Wait(0)) {
                    semaphoreOwnerGeneration = operationGeneration;
                    return true;
                }
                if (semaphoreOwnerGeneration == operationGeneration || pendingSkipGeneration == operationGeneration) {
                    return false;
                }
                pendingSkipGeneration = operationGeneration;
                shouldWait = true;
            }
            if (!shouldWait) {
                return false;
            }

            try {
                await refreshSemaphore.WaitAsync(cancellationToken);
            } catch {
                // A cancelled wait gives up this generation's waiting slot so a later caller may
                // wait.
                using (stateLock.EnterScope()) {
                    if (pendingSkipGeneration == operationGeneration) {
                        pendingSkipGeneration = null;
                    }
                }
                throw;
            }

            using (stateLock.EnterScope()) {
                if (pendingSkipGeneration == operationGeneration) {
                    pendingSkipGeneration = null;
                }
                if (!disposed && generation == operationGeneration) {
                    semaphoreOwnerGeneration = operationGeneration;
                    return true;
                }
                // Admission gained for a stale generation is handed straight back.
                refreshSemaphore.Release();
            }
            return false;
        }

        private void ReleaseRefreshAdmission() {
            using (stateLock.EnterScope()) {
                semaphoreOwnerGeneration = null;
                refreshSemaphore.Release();
            }
        }

        private CancellationTokenSource? TakeCurrentRefreshLocked() {
            CancellationTokenSource? cancellationTokenSource = refreshCancellationTokenSource;
            refreshCancellationTokenSource = null;
            return cancellationTokenSource;
        }

        private static void Cancel(CancellationTokenSource? cancellationTokenSource) {
            try {
                // RunAsync disposes its source in finally even after Reset took it from the field,
                // so this Cancel can race with that disposal.
                cancellationTokenSource?.Cancel();
            } catch (ObjectDisposedException) {
                // The cancellation source owner has already completed.
            }
        }
    }
}
