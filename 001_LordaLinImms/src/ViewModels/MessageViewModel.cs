/*
 * Backs a message dialog that shows a title and text, optionally with a confirm button, and
 * reports to its caller whether the user confirmed. A caller passes a Parameter through
 * SetParameter, which copies its values onto the bindable properties. The two commands then log,
 * record analytics and ask the navigator to close the view. Confirming sets resultValue to true
 * before closing. The Result task is completed with resultValue only when Dispose runs, so a
 * caller awaiting Result sees false for a dismissal or for any close that does not go through
 * ConfirmCommand.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using Microsoft.Maui.Dispatching;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class MessageViewModel : ViewModel,
    IViewModel<MessageViewModel.Parameter, bool>
{
    public class Parameter
    {
        // The default values specified here are the fallback values in case the properties are not set explicitly.
        public string MessageTitle { get; init; } = string.Empty;
        public string MessageText { get; init; } = null!;

        public bool IsScrollableLog { get; init; }

        public bool HasConfirmButton { get; init; } = false;

        // only relevant if HasConfirmButton == true
        public bool IsConfirmButtonDestructiveStyle { get; init; } = true;

        public bool IsConfirmButtonPreferredAction { get; init; } = false;

        /// <summary>
        /// When the caller leaves the button captions unset, they fall back to the localized
        /// resource strings.
        /// </summary>
        public string ConfirmationButtonText { get; init; } = AppResources.Confirm;

        public string DismissButtonText { get; init; } = AppResources.Dismiss;
    }

    /// <summary>
    /// Awaited by the caller. Neither command completes this task; it completes only from Dispose.
    /// </summary>
    public Task<bool> Result => result.Task;

    public ReactiveCommand<Unit, Unit> DismissCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

    [Reactive] private string messageTitle;
    [Reactive] private string messageText;
    [Reactive] private bool hasConfirmButton;
    public bool IsConfirmButtonDestructiveStyle { get; private set; }
    public bool IsConfirmButtonPreferredAction { get; private set; }
    public bool IsScrollableLog { get; private set; }

    public string ConfirmationButtonText { get; private set; }
    public string DismissButtonText { get; private set; }

    /// <summary>
    /// Continuations run asynchronously, so a caller awaiting Result does not resume inline inside
    /// Dispose before base.Dispose has run.
    /// </summary>
    private readonly TaskCompletionSource<bool> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    private readonly IViewModelNavigator navigator;
    private readonly IAnalyticsManager analyticsManager;
    /// <summary>
    /// Stays false unless DoConfirmAsync runs, so a dismissal or any other close yields false.
    /// </summary>
    private bool resultValue;

    public MessageViewModel(
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager)
    {
        ArgumentNullException.ThrowIfNull(navigator);
        this.navigator = navigator;
        ArgumentNullException.ThrowIfNull(analyticsManager);
        this.analyticsManager = analyticsManager;

        DismissCommand = ReactiveCommand.CreateFromTask(DoCloseAsync);
        ConfirmCommand = ReactiveCommand.CreateFromTask(DoConfirmAsync);
    }

    public void SetParameter(Parameter parameter)
    {
        IsScrollableLog = parameter.IsScrollableLog;
        MessageText = parameter.MessageText;
        MessageTitle = parameter.MessageTitle;
        HasConfirmButton = parameter.HasConfirmButton;
        IsConfirmButtonDestructiveStyle = parameter.IsConfirmButtonDestructiveStyle;
        IsConfirmButtonPreferredAction = parameter.IsConfirmButtonPreferredAction;
        ConfirmationButtonText = parameter.ConfirmationButtonText;
        DismissButtonText = parameter.DismissButtonText;

        if (!IsScrollableLog)
        {
            // Avoid logging frequently displayed logs
            Logger.LogInformation("Showing [{Title}] {Message}", MessageTitle, MessageText);
        }
    }

    private async Task DoCloseAsync()
    {
        Logger.LogInformation("Closed");
        // Analytics are awaited before closing, so the record is made while the view model is
        // still open.
        await RecordConfirmationAnalytics(false);
        await navigator.Close(this);
    }

    private async Task DoConfirmAsync()
    {
        Logger.LogInformation("Confirmed");
        await RecordConfirmationAnalytics(true);
        // Set before navigator.Close, so the confirmed value is already in place whenever Dispose
        // completes Result.
        resultValue = true;
        await navigator.Close(this);
    }

    private Task RecordConfirmationAnalytics(bool confirmed)
    {
        if (IsScrollableLog)
        {
            // Don't use analytics for scrollable messages
            return Task.CompletedTask;
        }

        var toTrack = new Dictionary<string, string>
        {
            // We record true/false for confirm/cancel
            { "CloseMessageViewConfirmed", confirmed ? AppResources.YesInternal : AppResources.NoInternal },
            { "MessageViewConfirmationMessage", MessageText },
        };

        return analyticsManager.Add(GetType(), "CloseMessageView", nameof(RecordConfirmationAnalytics),
            toTrack);
    }

    public override void Dispose()
    {
        // TrySetResult rather than SetResult, so a second Dispose call does not throw once the
        // task has already completed.
        result.TrySetResult(resultValue);
        base.Dispose();
    }
}
