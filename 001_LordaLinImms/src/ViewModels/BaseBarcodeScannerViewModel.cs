/*
 * Base view model for a scanner screen that offers the scanned text as an awaitable result. A
 * finished scan stores the text and runs the close command, and disposal completes the result with
 * that text, or with null if nothing was scanned.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using System.Reactive;
using System.Threading;

namespace LordaLin.Imms.ViewModels;

public abstract class BaseBarcodeScannerViewModel : ViewModel, IViewModelWithResult<string>, IDisposable
{
    public Task<string?> Result => tcs.Task;

    private readonly IViewModelNavigator navigator;

    /// <summary>
    /// Continuations run asynchronously, so code awaiting Result does not run inside Dispose.
    /// </summary>
    private readonly TaskCompletionSource<string?> tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private string? scanResult;

    protected BaseBarcodeScannerViewModel(IViewModelNavigator navigator)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        CloseCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseAsync));
    }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public override void Dispose()
    {
        tcs.TrySetResult(scanResult);

        base.Dispose();
    }

    public void OnScanFinished(string result)
    {
        scanResult = result;
        CloseCommand.InvokeCommand(default(Unit));
    }

    private Task DoCloseAsync(CancellationToken ct) => navigator.Close(this, null, ct);
}
