using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Provides a context for displaying progress operations. 
/// </summary>
public sealed class ProgressContext :
    IDisposable,
    IAsyncDisposable
{
    private readonly IViewModelNavigator navigator;

    public ProgressViewModel ViewModel { get; }

    private ProgressContext(
        IViewModelNavigator navigator,
        ProgressViewModel viewModel)
    {
        this.navigator = navigator;
        ViewModel = viewModel;
    }

    /// <summary>
    /// Closes and disposes the ProgressViewModel if visible.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Only closes the overlay if it is still in the store; it may already have been closed by
        // the user or replaced by a newer progress context.
        if (navigator.ViewPresenter.ViewModelStore.Contains(ViewModel))
        {
            await navigator.Close(ViewModel);
        }
    }

    /// <summary>
    /// Closes and disposes the ProgressViewModel if visible.
    /// </summary>
    public void Dispose()
    {
        if (navigator.ViewPresenter.ViewModelStore.Contains(ViewModel))
        {
#pragma warning disable VSTHRD110
            // Synchronous disposal cannot await, so the close runs in the background and its
            // completion is not observed here.
            navigator.Close(ViewModel).RunAndForget();
#pragma warning restore VSTHRD110
        }
    }

    /// <param name="navigator">The navigator.</param>
    /// <param name="options">The optional view presenter options.</param>
    /// <param name="ct">The cancellation token.</param>
    public static async Task<ProgressContext> CreateAsync(
        IViewModelNavigator navigator,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default)
    {
        // Any overlay still open is closed first so that at most one progress view is shown at a
        // time.
        ArgumentNullException.ThrowIfNull(navigator);

        // close existing
        await navigator.CloseAny<ProgressViewModel>(ct);

        // create new
        var viewModel = await navigator.Navigate<ProgressViewModel>(options, ct);

        return new(navigator, viewModel);
    }
}

public static class ProgressContextExtensions
{
    /// <summary>
    /// Displays a progress message to the user.
    /// </summary>
    /// <param name="navigator">The navigator.</param>
    /// <param name="options">The optional view presenter options.</param>
    /// <param name="ct">The cancellation token.</param>
    public static Task<ProgressContext> DisplayProgressAsync(
        this IViewModelNavigator navigator,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default)
    {
        return ProgressContext.CreateAsync(navigator, options, ct);
    }

    /// <summary>
    /// Reports a progress update to the progress listener if it is not null.
    /// </summary>
    /// <param name="listener">The progress listener to report the update to. If null, the method does nothing.</param>
    /// <param name="message">The progress message to display.</param>
    /// <param name="secondaryMessage">The secondary progress message to display.</param>
    /// <param name="progress">The progress percentage (0-100).</param>
    /// <param name="indicatorStyle">The progress indicator style.</param>
    /// <param name="keepOpenMessage">The keep-open message to display.</param>
    public static void Report(
        this IProgress<ProgressUpdate>? listener,
        string message,
        string? secondaryMessage = null,
        int? progress = null,
        ProgressIndicatorStyle? indicatorStyle = null,
        string? keepOpenMessage = null)
    {
        listener?.Report(new ProgressUpdate
        {
            Message = message,
            SecondaryMessage = secondaryMessage,
            KeepOpenMessage = keepOpenMessage,
            Progress = progress,
            IndicatorStyle = indicatorStyle,
        });
    }

    /// <summary>
    /// Reports a progress update to the progress context.
    /// </summary>
    /// <param name="context">The progress context.</param>
    /// <param name="message">The progress message to display.</param>
    /// <param name="secondaryMessage">The secondary progress message to display.</param>
    /// <param name="progress">The progress percentage (0-100).</param>
    /// <param name="indicatorStyle">The progress indicator style.</param>
    /// <param name="keepOpenMessage">The keep-open message to display.</param>
    public static void Report(
        this ProgressContext? context,
        string message,
        string? secondaryMessage = null,
        int? progress = null,
        ProgressIndicatorStyle? indicatorStyle = null,
        string? keepOpenMessage = null)
    {
        context?.ViewModel?.Progress?.Report(
            message,
            secondaryMessage,
            progress,
            indicatorStyle,
            keepOpenMessage);
    }

    /// <summary>
    /// Shows the overlay only when the task outlasts delay milliseconds; with the default 1000, a
    /// task done in 300 ms never shows it. A delay of zero or less shows it at once.
    /// </summary>
    public static async Task WithProgressMessage(
        this Task task,
        IViewModelNavigator navigator,
        string message,
        string? secondaryMessage = null,
        int delay = 1000,
        IViewPresenterOptions? options = null,
        ProgressIndicatorStyle? indicatorStyle = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(task);
        ArgumentNullException.ThrowIfNull(navigator);
        ArgumentNullException.ThrowIfNull(message);

        if (delay > 0)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // Whichever finishes first wins; the linked source lets the pending delay be cancelled
            // early, and outer cancellation also ends the wait.
            var completedTask = await Task.WhenAny(task, Task.Delay(delay, cts.Token)).ConfigureAwait(false);
            if (completedTask == task)
            {
                // Stops the unused timer; awaiting the task then rethrows its exception, if any.
                await cts.CancelAsync();
                await task;
                return;
            }
        }
        // Disposal closes the overlay when the task ends, including when it throws.
        await using var pc = await DisplayProgressAsync(navigator, options, ct).ConfigureAwait(false);
        pc.Report(message, secondaryMessage, indicatorStyle: indicatorStyle);
        await task;
    }

    public static async Task<T> WithProgressMessage<T>(
        this Task<T> task,
        IViewModelNavigator navigator,
        string message,
        string? secondaryMessage = null,
        int delay = 1000,
        IViewPresenterOptions? options = null,
        ProgressIndicatorStyle? indicatorStyle = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(task);
        ArgumentNullException.ThrowIfNull(navigator);
        ArgumentNullException.ThrowIfNull(message);

        if (delay > 0)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // Same delayed-overlay rule as the non-generic overload, but the task's value is
            // passed back to the caller.
            var completedTask = await Task.WhenAny(task, Task.Delay(delay, cts.Token)).ConfigureAwait(false);
            if (completedTask == task)
            {
                await cts.CancelAsync();
                return await task;
            }
        }
        await using var pc = await DisplayProgressAsync(navigator, options, ct).ConfigureAwait(false);
        pc.Report(message, secondaryMessage, indicatorStyle: indicatorStyle);
        return await task;
    }

    /// <summary>
    /// A context without a view model tells the user to restart the app and returns false; callers
    /// are expected to stop on false.
    /// </summary>
    public static async Task<bool> IsProgressContextValidAsync(this ProgressContext? context, IViewModelNavigator navigator, CancellationToken ct)
    {
        if (context?.ViewModel is not null)
        {
            return true;
        }
        await navigator.NavigateMessage(AppResources.ApplicationErrorPleaseRestartTheApp, ct: ct);
        return false;
    }
}
