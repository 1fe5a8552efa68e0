/*
 * Creates user feedback either as an email composed on the device or as a queued Jira issue,
 * chosen from the instance's feedback settings read inside a data action. CreateFeedback runs
 * DoCreateFeedbackAsync through the data action executor. Local update conflicts are logged,
 * tracked and shown as a message, while other exceptions propagate. Email is used when the server
 * host matches an AppConstants.GoogleDomains pattern or a feedback email is configured. Otherwise
 * a Jira issue is queued only if JiraFeedbackEnabled is true. The constructor subscribes to the
 * queue's CreatedIssueKey event and Dispose unsubscribes, so the message about a created issue
 * keeps appearing until the manager is disposed.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public sealed class FeedbackActionManager : IFeedbackActionManager, IDisposable
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IFileManager fileManager;
    private readonly IViewModelNavigator navigator;
    private readonly IHasUserSession hasUserSession;
    private readonly IFeedbackQueueService feedbackQueue;
    private readonly IFormAutoSaveManager formAutoSaveManager;
    private readonly ILogger logger = Logging.GetLogger<FeedbackActionManager>();
    private readonly IEmail email;

    public FeedbackActionManager(
        IDataActionExecutor dataActionExecutor,
        IFileManager fileManager,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IFeedbackQueueService feedbackQueue,
        IFormAutoSaveManager formAutoSaveManager,
        IEmail email)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.feedbackQueue = feedbackQueue ?? throw new ArgumentNullException(nameof(feedbackQueue));
        this.formAutoSaveManager = formAutoSaveManager ?? throw new ArgumentNullException(nameof(formAutoSaveManager));
        this.email = email ?? throw new ArgumentNullException(nameof(email));
        // The queue now holds a reference to this manager through the handler until Dispose
        // removes it.
        feedbackQueue.CreatedIssueKey += OnCreatedIssueKey;
    }

    public void Dispose()
    {
        feedbackQueue.CreatedIssueKey -= OnCreatedIssueKey;
    }

    public async Task CreateFeedback(FeedbackModel model, ProgressContext? progressContext, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);
        // Cancellation is checked before the data action starts.
        ct.ThrowIfCancellationRequested();

        // Only exceptions that IsLocalUpdateConflict recognises are caught here, and the user gets
        // a message about them. Every other failure reaches the caller.
        try
        {
            await dataActionExecutor.Run(async (dc, ct) =>
                await DoCreateFeedbackAsync(dc, model, progressContext, ct), ct);
        }
        catch (Exception e) when (e.IsLocalUpdateConflict())
        {
            logger.LogError(e, "Failed to create feedback");
            CrashHelper.TrackError(e);
            await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, ct: ct);
        }
    }

    private async Task DoCreateFeedbackAsync(DbContext dc, FeedbackModel model, ProgressContext? progressContext, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(model);
        ct.ThrowIfCancellationRequested();

        // Determines the feedback type from the instance settings
        var feedbackSetting = await GetFeedbackSetting(dc, ct);

        // The session's Uri host decides the email branch, so a user session must exist here.
        var serverUri = hasUserSession.UserSession.Uri;

        // If server is on Google domain we create email feedback
        if (AppConstants.GoogleDomains.Any(it => it.IsMatch(serverUri.Host)) ||
            !string.IsNullOrEmpty(feedbackSetting?.Email))
        {
            await CreateEmailFeedback(model, feedbackSetting, ct);
            return;
        }

        // JiraFeedbackEnabled is compared with true, so a null value or a missing setting counts
        // as disabled and only a warning is logged.
        var feedbackEnabled = feedbackSetting != null && feedbackSetting.JiraFeedbackEnabled == true;
        if (!feedbackEnabled)
        {
            logger.LogWarning("Feedback is not enabled for the server. No feedback will be created");
        }
        else
        {
            await CreateJiraFeedback(model, progressContext, ct);
        }
    }

    private async Task CreateJiraFeedback(FeedbackModel model, ProgressContext? progressContext, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // If the feedback is user initiated then we show progress bar
        if (model.UserInitiatedFeedback)
        {
            // Progress is reported only for feedback the user started. Automatic feedback runs
            // without it.
            progressContext?.Report(AppResources.SavingFeedback);
        }

        // The issue is created later by the queue. Its key comes back through the CreatedIssueKey
        // event, not from this call.
        await feedbackQueue.Enqueue<CreateFeedbackAction>(model, ct);

        // For auto feedback where the fields are hidden, we would end up deleting the saved fields if we
        // do not check for user initiated feedback
        if (model.UserInitiatedFeedback)
        {
            // Saved form fields are cleared only for user feedback. Automatic feedback hides those
            // fields, so clearing them would delete the user's saved input.
            formAutoSaveManager.Clear(model);
        }
    }

    private async Task CreateEmailFeedback(FeedbackModel model, FeedbackSetting? feedbackSetting, CancellationToken ct)
    {
        // There is a single recipient. When no email is configured, which happens on the
        // domain-match path, a fixed fallback address is used.
        var addresses = new List<string>(1)
        {
            feedbackSetting?.Email ?? "support@feedback.example"
        };
        try
        {
            var emailMessage = new EmailMessage
            {
                To = addresses,
                Subject = AppResources.FeedbackSubject,
                Body = model.Comments
            };
            // Attachments are added only when model.Files has entries. For example, with no files
            // and two log files, nothing is attached. Union also removes duplicate entries between
            // the two lists.
            if (model.Files.Any())
            {
                emailMessage.Attachments = model.Files.Union(model.LogFiles)
                                                .Select(it =>
                                                    new EmailAttachment(fileManager.GetPath(FileManagerType.File, it.Digest),
                                                        it.ContentType)).ToList();
            }

            await email.ComposeAsync(emailMessage);
        }
        catch (FeatureNotSupportedException fnsEx)
        {
            // An unsupported email feature on the device gets its own message, and any other
            // failure gets a generic one.
            logger.LogError(fnsEx, "Feature not supported");
            var messageViewModel = await navigator.NavigateMessage(AppResources.EmailIsNotSupported, ct: ct);
            // A null view model means no message was shown. Otherwise the method waits until the
            // message's Result completes before returning.
            if (messageViewModel == null) return;
            await messageViewModel.Result;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error occurred while try to send email feedback");
            var messageViewModel = await navigator.NavigateMessage(AppResources.EmailSendingFailed, ct: ct);
            if (messageViewModel == null) return;
            await messageViewModel.Result;
        }
    }

    private static async Task<FeedbackSetting?> GetFeedbackSetting(DbContext dc, CancellationToken ct)
    {
        var instanceSetting = await dc.GetInstanceSettingAsync(ct);
        // A missing instance setting gives null, which leads to no email address and Jira being
        // disabled.
        return instanceSetting?.FeedbackSetting;
    }

    /// <summary>
    /// The message with the new issue key is shown without awaiting or passing a cancellation
    /// token.
    /// </summary>
    private void OnCreatedIssueKey(object? sender, string createdIssueKey) =>
        navigator.NavigateMessage($"{AppResources.SupportTicket} {createdIssueKey} {AppResources.Created}").RunAndForget();
}
