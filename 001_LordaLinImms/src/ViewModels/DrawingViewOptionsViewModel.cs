/*
 * Offers three ways to view a drawing and hands the pick back through the Result task. Each
 * command logs the choice for analytics, stores the matching DrawingViewOptions in resultValue,
 * then asks the navigator to close this view model. Result is completed only in Dispose, with
 * whatever resultValue holds at that moment, so a view that closes without any command yields
 * ItemsOnly.
 */
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public partial class DrawingViewOptionsViewModel
    : ViewModel, IViewModel<DrawingViewOptionsViewModel.Parameter, DrawingViewOptions>
{
    private readonly IViewModelNavigator navigator;
    private readonly IAnalyticsManager analyticsManager;

    /// <summary>
    /// Set from the parameter and sent with each analytics event as the confirmation message.
    /// </summary>
    [Reactive] private string messageText;
    
    public Task<DrawingViewOptions> Result => result.Task;
    public ReactiveCommand<Unit, bool> ViewOnWebCommand { get; }
    public ReactiveCommand<Unit, bool> ViewInAppCommand { get; }
    public ReactiveCommand<Unit, bool> ViewItemsOnlyCommand { get; }
    public string Title { get; private set; }

    /// <summary>
    /// The answer Result gets if Dispose runs before any command has stored a choice.
    /// </summary>
    private DrawingViewOptions resultValue = DrawingViewOptions.ItemsOnly;
    /// <summary>
    /// RunContinuationsAsynchronously stops code that awaits Result from running inline inside
    /// Dispose when TrySetResult is called.
    /// </summary>
    private readonly TaskCompletionSource<DrawingViewOptions> result = new TaskCompletionSource<DrawingViewOptions>(
        TaskCreationOptions.RunContinuationsAsynchronously
    );

    public DrawingViewOptionsViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        this.ViewOnWebCommand = ReactiveCommand
            .CreateFromTask<bool>(new Func<CancellationToken, Task<bool>>(DoViewOnTheWebAsync).MemoizeTask());
        this.ViewInAppCommand = ReactiveCommand
            .CreateFromTask<bool>(new Func<CancellationToken, Task<bool>>(DoViewInAppAsync).MemoizeTask());
        this.ViewItemsOnlyCommand = ReactiveCommand
            .CreateFromTask<bool>(new Func<CancellationToken, Task<bool>>(DoViewItemsOnlyAsync).MemoizeTask());
    }
    
    public void SetParameter(Parameter parameter)
    {
        this.MessageText = parameter.MessageText;
    }

    public override void Dispose()
    {
        // TrySetResult lets a repeated Dispose pass without throwing; only the first call fixes
        // the value.
        result.TrySetResult(resultValue);
        base.Dispose();
    }
    
    private async Task<bool> DoViewOnTheWebAsync(
        CancellationToken ct = default)
    {
        DoRecordUserChoiceAnalyticsAsync(AppResources.ViewOnTheWeb);
        // Stored before the close is awaited, so the choice is already in place whenever Dispose
        // completes Result.
        this.resultValue = DrawingViewOptions.OnWeb;
        await navigator.Close(this, ct: ct);
        return true;
    }
    
    private async Task<bool> DoViewInAppAsync(
        CancellationToken ct = default)
    {
        DoRecordUserChoiceAnalyticsAsync(AppResources.ViewInApp);
        this.resultValue = DrawingViewOptions.InApp;
        await navigator.Close(this, ct: ct);
        return true;
    }
    
    private async Task<bool> DoViewItemsOnlyAsync(
        CancellationToken ct = default)
    {
        DoRecordUserChoiceAnalyticsAsync(AppResources.ViewItemListOnly);
        this.resultValue = DrawingViewOptions.ItemsOnly;
        await navigator.Close(this, ct: ct);
        return true;
    }
    
    /// <summary>
    /// Despite its name this returns void: the task from Add goes to RunAndForget, and the command
    /// carries on without waiting for it.
    /// </summary>
    private void DoRecordUserChoiceAnalyticsAsync(string resultText)
    {
        var additional = new Dictionary<string, string>
        {
            { "ViewDrawingMessaggeViewResult", resultText },
            { "ViewDrawingMessageViewConfirmationMessage", this.MessageText }
        };
        this.analyticsManager.Add(GetType(), "ViewDrawingMessageViewClose",
            nameof(DoRecordUserChoiceAnalyticsAsync), additional).RunAndForget();
    }
    
    public class Parameter
    {
        public string MessageText { get; init; }
    }
}
