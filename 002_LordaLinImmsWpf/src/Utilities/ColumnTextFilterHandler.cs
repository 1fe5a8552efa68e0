/*
 * Debounces column filter text and applies it to the view model that is current when the 300 ms
 * quiet period ends. Queue stamps each request with a rising sequence number and keeps it as
 * pending. Activate subscribes the throttled stream on the UI scheduler and replays a pending
 * request that was queued while nothing was listening. Invalidate and Dispose drop the pending
 * request.
 */
using LordaLin.Imms.ViewModels;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace LordaLin.Imms.Wpf.Utilities;

internal sealed class ColumnTextFilterHandler<TOwner>(
    Func<TOwner?> currentOwner,
    Action<TOwner, string?> applyFilter)
    : IDisposable
    where TOwner : class, IViewModel {

    private static readonly TimeSpan FilterDelay = TimeSpan.FromMilliseconds(300);

    private readonly Func<TOwner?> currentOwner = currentOwner ?? throw new ArgumentNullException(nameof(currentOwner));
    private readonly Action<TOwner, string?> applyFilter = applyFilter ?? throw new ArgumentNullException(nameof(applyFilter));
    private readonly Subject<Request> requests = new();
    private Request? pendingRequest;
    private long sequence;

    public void Activate(CompositeDisposable disposables) {
        this.requests
            .Throttle(FilterDelay, ReactiveUI.RxApp.MainThreadScheduler)
            .Subscribe(this.Apply)
            .DisposeWith(disposables);

        if (this.pendingRequest is { } request && this.IsCurrent(request)) {
            this.requests.OnNext(request);
        }
    }

    public void Queue(string? text) {
        var owner = this.currentOwner();
        if (owner == null) {
            return;
        }

        var request = new Request(owner, text, ++this.sequence);
        this.pendingRequest = request;
        this.requests.OnNext(request);
    }

    public void Invalidate() {
        this.pendingRequest = null;
        // A default request has no owner, so it replaces whatever is waiting in the throttle and
        // IsCurrent then discards it.
        this.requests.OnNext(default);
    }

    public void Dispose() {
        this.pendingRequest = null;
        this.requests.Dispose();
    }

    private void Apply(Request request) {
        if (!this.IsCurrent(request)) {
            return;
        }

        if (this.pendingRequest?.Sequence == request.Sequence) {
            this.pendingRequest = null;
        }

        this.applyFilter(request.Owner!, request.Text);
    }

    /// <summary>
    /// A request is stale if a newer Queue call ran (typing a, then ab, gives sequences 1 and 2, so
    /// only 2 applies), if the owner changed, or if the owner was disposed.
    /// </summary>
    private bool IsCurrent(Request request) {
        return request.Owner is { } owner
            && request.Sequence == this.sequence
            && ReferenceEquals(owner, this.currentOwner())
            && !owner.Metadata.Disposed;
    }

    private readonly record struct Request(TOwner? Owner, string? Text, long Sequence);
}
