using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// ViewModel for <see cref="Views.OpenPdfFileMessagePage"/>.
/// </summary>
public sealed class OpenPdfFileMessageViewModel : ViewModel, IViewModel<OpenPdfFileMessageViewModel.Parameter, OpenPdfFileOptions?>
{
    private readonly IViewModelNavigator navigator;
    private readonly IAnalyticsManager analyticsManager;
    /// <summary>
    /// Continuations run asynchronously so a caller awaiting Result does not resume inline inside
    /// Close or Dispose.
    /// </summary>
    private readonly TaskCompletionSource<OpenPdfFileOptions?> result = new TaskCompletionSource<OpenPdfFileOptions?>(TaskCreationOptions.RunContinuationsAsynchronously);
    private FileMetaData? fileMetaData;
    private OpenPdfFileOptions? resultValue;

    /// <summary>
    /// Computed again on every read from the current file metadata; null when no metadata was
    /// given.
    /// </summary>
    private Dictionary<string, string>? FileTrackingProperties => this.fileMetaData?.GetMinimalTrackingProperties();

    /// <inheritdoc/>
    public Task<OpenPdfFileOptions?> Result => this.result.Task;

    /// <summary>
    /// Gets the open command.
    /// </summary>
    public ReactiveCommand<Unit, bool> OpenCommand { get; }

    /// <summary>
    /// Gets the open in other app command.
    /// </summary>
    public ReactiveCommand<Unit, bool> SaveCommand { get; }

    /// <summary>
    /// Gets the open in other app and do not show again command.
    /// </summary>
    public ReactiveCommand<Unit, bool> SaveDoNotShowCommand { get; }

    /// <summary>
    /// Gets the cancel command.
    /// </summary>
    public ReactiveCommand<Unit, bool> CancelCommand { get; }

    /// <summary>
    /// Gets the message text.
    /// </summary>
    public string MessageText { get; private set; } = AppResources.ViewingLargePdfFiles;

    /// <summary>
    /// Gets the value that indicates whether the message should be shown.
    /// </summary>
    public bool ShowMessage { get; private set; }

    /// <summary>
    /// Gets the value that indicates whether the open in infra link button should be shown.
    /// </summary>
    public bool AllowOpenInZenviVan { get; private set; } = true;

    /// <summary>
    /// Gets the value that indicates whether the do not show again button should be shown.
    /// </summary>
    public bool AllowDoNotShowAgain { get; private set; } = true;

    /// <summary>
    /// Gets the value that indicates whether the do not show again button should be shown.
    /// </summary>
    public bool ShowDoNotShowAgain => this.ShowMessage && this.AllowDoNotShowAgain;

    /// <summary>
    /// Gets the title.
    /// </summary>
    public static string Title => AppResources.OpenPdf;

    /// <summary>
    /// Initializes a new instance of the <see cref="OpenPdfFileMessageViewModel"/> class.
    /// </summary>
    /// <param name="navigator"><see cref="IViewModelNavigator"/> interface instance.</param>
    /// <param name="analyticsManager">An instance of <see cref="IAnalyticsManager"/>.</param>
    public OpenPdfFileMessageViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        // Each handler is wrapped by FuncDecorator.MemoizeTask before being turned into a command.
        this.OpenCommand = ReactiveCommand.CreateFromTask<bool>(FuncDecorator.MemoizeTask<bool>(this.OpenAsync));
        this.SaveCommand = ReactiveCommand.CreateFromTask<bool>(FuncDecorator.MemoizeTask<bool>(this.SaveAsync));
        this.SaveDoNotShowCommand = ReactiveCommand.CreateFromTask<bool>(FuncDecorator.MemoizeTask<bool>(this.SaveDoNotShowAsync));
        this.CancelCommand = ReactiveCommand.CreateFromTask<bool>(FuncDecorator.MemoizeTask<bool>(this.CancelAsync));
    }

    /// <inheritdoc/>
    public override void Dispose()
    {
        // The result completes only on dispose, with the chosen option or null after cancel or
        // dismissal; TrySetResult keeps a repeated Dispose from throwing.
        _ = this.result.TrySetResult(this.resultValue);
        base.Dispose();
    }

    /// <inheritdoc/>
    public void SetParameter(Parameter parameter)
    {
        this.ShowMessage = parameter.ShowMessage;
        // A null message falls back to the default large-file text.
        this.MessageText = parameter.MessageText ?? AppResources.ViewingLargePdfFiles;
        this.AllowOpenInZenviVan = parameter.AllowOpenInZenviVan;
        this.AllowDoNotShowAgain = parameter.AllowDoNotShowAgain;

        this.fileMetaData = parameter.FileMetaData;
    }

    private async Task<bool> OpenAsync(CancellationToken ct)
    {
        // When opening here is not allowed the command returns false and no result is recorded.
        if (!this.AllowOpenInZenviVan)
        {
            return false;
        }

        await this.analyticsManager.Add(this.GetType(), "OpenPdfFileInZenviVan", nameof(this.OpenAsync), this.FileTrackingProperties);

        return await this.DoSetResultAndCloseAsync(OpenPdfFileOptions.Open, ct);
    }

    private async Task<bool> SaveAsync(CancellationToken ct)
    {
        await this.analyticsManager.Add(this.GetType(), "OpenPdfFileInOtherApp", nameof(this.SaveAsync), this.FileTrackingProperties);

        return await this.DoSetResultAndCloseAsync(OpenPdfFileOptions.Save, ct);
    }

    private async Task<bool> SaveDoNotShowAsync(CancellationToken ct)
    {
        // The do-not-show-again choice is refused when that option is disabled, so it can never be
        // returned in that case.
        if (!this.AllowDoNotShowAgain)
        {
            return false;
        }

        await this.analyticsManager.Add(this.GetType(), "OpenPdfFileInOtherAppAndDoNotShowAgain", nameof(this.SaveDoNotShowAsync), this.FileTrackingProperties);

        return await this.DoSetResultAndCloseAsync(OpenPdfFileOptions.SaveDoNotShow, ct);
    }

    private async Task<bool> CancelAsync(CancellationToken ct)
    {
        // Cancel closes without setting resultValue, so Result completes with null.
        this.Logger.LogInformation("Result: Cancelled, Info: {Info}", this.FileTrackingProperties is { } properties ? string.Join(" ", properties) : string.Empty);

        await this.analyticsManager.Add(this.GetType(), "OpenPdfFileCancel", nameof(this.CancelAsync), this.FileTrackingProperties);

        await this.navigator.Close(this, ct: ct);

        return true;
    }

    private async Task<bool> DoSetResultAndCloseAsync(OpenPdfFileOptions option, CancellationToken ct)
    {
        this.Logger.LogInformation("Result: {Result}, Info: {Info}", option.GetEnumMemberAttributeValue(), this.FileTrackingProperties is { } properties ? string.Join(" ", properties) : string.Empty);

        // The option must be stored before Close, because closing can dispose this view model, and
        // Dispose publishes resultValue.
        this.resultValue = option;

        await this.navigator.Close(this, ct: ct);

        return true;
    }

    /// <summary>
    /// Parameter for <see cref="OpenPdfFileMessageViewModel"/>.
    /// </summary>
    public class Parameter
    {
        /// <summary>
        /// Gets or sets a value indicating whether to show the message.
        /// </summary>
        public bool ShowMessage { get; set; }

        /// <summary>
        /// Gets or sets file info.
        /// </summary>
        public FileMetaData FileMetaData { get; init; } = null!;

        /// <summary>
        /// Gets or sets the message text.
        /// </summary>
        public string? MessageText { get; init; }

        /// <summary>
        /// Gets or sets a value indicating whether to allow opening the file in the infra link.
        /// </summary>
        public bool AllowOpenInZenviVan { get; init; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether to allow the "do not show again" option.
        /// </summary>
        public bool AllowDoNotShowAgain { get; init; } = true;
    }
}
