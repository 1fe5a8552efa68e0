/*
 * Turns a stored feedback job into a remote issue and attaches its files. Commit loads the job,
 * builds client settings from the instance feedback setting, reuses the issue named by job.Ticket
 * or creates a new one, and saves the issue key on the job before uploading files. Because the key
 * is saved first, a rerun after a failed upload finds that issue through GetIssueAsync instead of
 * creating another. Local files are deleted only after the upload returns, and the key is exposed
 * through RemoteIssueKey.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public sealed class CreateFeedbackAction : FeedbackAction
{
    //// Constructors ////
    public CreateFeedbackAction(IFileManager fileManager)
        : base(fileManager) { }

    //// Methods ////
    public override async Task Commit(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // A missing job throws instead of creating an empty issue.
        var job = await dc.Set<FeedbackJob>().FirstOrDefaultAsync(it => it.Id == FeedbackJobId, ct) ?? throw new InvalidOperationException("job");
        var setting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
        var config = GetClientConfig(setting?.FeedbackSetting);
        // The client is disposed when Commit returns, after attachments are sent.
        using var jiraClient = new JiraFeedbackClient(config);
        var issue = await GetIssueAsync(jiraClient, job, ct) ?? await CreateIssueAsync(jiraClient, config, job, ct);

        job.Ticket = issue.Key;
        await dc.SaveChangesAsync(ct);

        await AttachFilesAsync(jiraClient, issue.Key, job, ct);

        // Runs only after AttachFilesAsync returns, so a failed upload leaves the files for a
        // later attempt.
        job.Files.ForAll(it => FileManager.Delete(FileManagerType.File, it.Value));

        RemoteIssueKey = issue.Key;
    }

    /// <summary>
    /// Instance values are used only when URL, consumer key and secret are all non-empty; otherwise
    /// the fixed defaults below apply. Empty project and ticket type also fall back to defaults,
    /// and an empty priority stays empty, which CreateIssueAsync turns into no priority.
    /// </summary>
    public static FeedBackClientConfig GetClientConfig(FeedbackSetting feedbackSetting)
    {
        if(feedbackSetting is { } && string.IsNullOrEmpty(feedbackSetting.JiraUrl) == false && string.IsNullOrEmpty(feedbackSetting.JiraConsumerKey) == false && string.IsNullOrEmpty(feedbackSetting.JiraConsumerSecret) == false)
        {
            return new()
            {
                Url = feedbackSetting.JiraUrl,
                Username = feedbackSetting.JiraConsumerKey,
                Password = feedbackSetting.JiraConsumerSecret,
                Project = string.IsNullOrEmpty(feedbackSetting.JiraProject) ? "ILS" : feedbackSetting.JiraProject,
                TicketTypeId = "11175",
                TicketType = string.IsNullOrEmpty(feedbackSetting.JiraTicketType) ? "Support" : feedbackSetting.JiraTicketType,
                TicketPriority = string.IsNullOrEmpty(feedbackSetting.JiraTicketPriority) ? string.Empty : feedbackSetting.JiraTicketPriority,
            };
        }
        // Returned when the setting is null or any of the three required values is empty.
        return new()
        {
            Url = "https://api.atlassian.com/ex/jira/<JIRA_CLOUD_ID>",
            Username = "<JIRA_SERVICE_ACCOUNT>",
            Password = "<JIRA_API_TOKEN>",
            Project = "ILS",
            TicketTypeId = "11175",
            TicketType = "Support",
            TicketPriority = string.Empty,
        };
    }

    /// <summary>
    /// Null when the job has no recorded ticket, which makes Commit create a new issue.
    /// </summary>
    private static async Task<JiraIssueResponse> GetIssueAsync(JiraFeedbackClient jiraClient, FeedbackJob job, CancellationToken ct)
    {
        if (string.IsNullOrEmpty(job.Ticket))
        {
            return null;
        }
        return await jiraClient.GetIssueAsync(job.Ticket, ct);
    }

    private static async Task<JiraIssueResponse> CreateIssueAsync(JiraFeedbackClient jiraClient, FeedBackClientConfig config, FeedbackJob job, CancellationToken ct)
    {
        var labels = new List<string>();
        // Labels are stored pipe-separated: "crash|ui" yields crash and ui, minus any entry equal
        // to FeedbackUserInitiatedLabel.
        labels.AddRange(job.Labels.Split('|').Where(it => it != AppConstants.FeedbackUserInitiatedLabel));

        var fields = new JiraIssueCreateFields()
        {
            Project = new JiraProject() { Key = config.Project },
            Summary = job.Name,
            Description = JiraAdfDocument.FromPlainText(job.Description),
            IssueType = new JiraIssueType() { Name = config.TicketType },
            Labels = labels.Count <= 0 ? null : labels.ToArray(),
            Priority = string.IsNullOrEmpty(config.TicketPriority) ? null : new() { Name = config.TicketPriority },
        };
        var request = new JiraIssueCreateRequest() { Fields = fields };
        return await jiraClient.CreateIssueAsync(request, ct);
    }

    /// <summary>
    /// Only files that still exist are attached, named by their dictionary key and sent with a
    /// generic binary content type; when none remain, no upload call is made.
    /// </summary>
    private async Task AttachFilesAsync(JiraFeedbackClient jiraClient, string issueKey, FeedbackJob job, CancellationToken ct)
    {
        var attachments = new List<JiraAttachment>();
        foreach (var file in job.Files.Where(it => FileManager.Exists(FileManagerType.File, it.Value)))
        {
            ct.ThrowIfCancellationRequested();
            var filePath = FileManager.GetPath(FileManagerType.File, file.Value);
            attachments.Add(new JiraAttachment(file.Key, filePath, "application/octet-stream"));
        }
        if (attachments.Count == 0)
        {
            return;
        }
        await jiraClient.AttachFilesAsync(issueKey, attachments, ct);
    }
}
