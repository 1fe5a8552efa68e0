/*
 * Files a "Login Failed" Jira issue for selected exceptions when the server host matches one of
 * AppConstants.LordaLinDomains. The report holds the server URL, the optional username and the
 * exception message, and up to two of the newest log files are attached to it. The issue is
 * created first because the attachment call needs its returned key. Any failure while creating or
 * uploading is passed to ExceptionHandler.OnIgnoredException instead of reaching the caller.
 */
using LordaLin.Imms.Diagnostics;
using System.Net;
using System.Text;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities;

public sealed class ExceptionFeedbackGenerator : IExceptionFeedbackGenerator
{
    private readonly ILogFileProvider logFileProvider;

    public ExceptionFeedbackGenerator(ILogFileProvider logFileProvider)
    {
        // Rejects a null provider at construction, because log files are read after the issue
        // exists.
        this.logFileProvider = logFileProvider ?? throw new ArgumentNullException(nameof(logFileProvider));
    }

    public async Task CreateFeedbackIfNeeded(Exception e, string serverUri, string? username = null, CancellationToken ct = default)
    {
        if (ShouldCreateFeedBackForException(e))
        {
            // The Uri is parsed outside the try block, so a malformed serverUri throws to the
            // caller instead of being ignored.
            if (AppConstants.LordaLinDomains.Any(it => it.IsMatch(new Uri(serverUri).Host)))
            {
                var sb = new StringBuilder();
                sb.AppendLine($"Server Url: {serverUri}");
                if (!string.IsNullOrWhiteSpace(username))
                    sb.AppendLine($"Username: {username}");
                sb.AppendLine($"Error: {e.Message}");

                var config = CreateFeedbackAction.GetClientConfig(null!);

                try
                {
                    using var client = new JiraFeedbackClient(config);

                    var fields = new JiraIssueCreateFields
                    {
                        Project = new JiraProject { Key = config.Project },
                        Summary = "Login Failed",
                        Description = JiraAdfDocument.FromPlainText(sb.ToString()),
                        IssueType = new JiraIssueType { Name = config.TicketType },
                        Priority = !String.IsNullOrEmpty(config.TicketPriority) ? new JiraPriority { Name = config.TicketPriority } : null,
                    };

                    var jiraIssueResponse = await client.CreateIssueAsync(new JiraIssueCreateRequest { Fields = fields }, ct)
                        .ConfigureAwait(false);

                    var attachments = new List<JiraAttachment>();
                    // The two newest files by LastWriteTime are chosen before checking Exists, so
                    // a missing file leaves fewer than two attachments. Cancellation is checked
                    // once for each existing file.
                    foreach (var logFile in logFileProvider.GetLogFiles().OrderByDescending(it => it.LastWriteTime).Take(2))
                    {
                        if (logFile.Exists)
                        {
                            ct.ThrowIfCancellationRequested();
                            attachments.Add(new JiraAttachment(logFile.Name, logFile.FullName, "application/octet-stream"));
                        }
                    }

                    // The attach call is skipped when no log file exists.
                    if (attachments.Count > 0)
                    {
                        await client.AttachFilesAsync(jiraIssueResponse.Key, attachments, ct).ConfigureAwait(false);
                    }
                }
                catch (Exception createExceptionUploadException)
                {
                    // Expected to fail on occasion and not crash app if not uploaded
                    ExceptionHandler.OnIgnoredException(createExceptionUploadException);
                }
            }
        }
    }

    private static bool ShouldCreateFeedBackForException(Exception e)
    {
        // Both substrings must be present for this message to be suppressed.
        if (e.Message.Contains("com.apple.AuthenticationServices.WebAuthenticationSession") &&
            e.Message.Contains("1."))
        {
            return false;
        }

        // Messages ending with these texts are never reported.
        if (
            e.Message.EndsWith("Timeout")
            || e.Message.EndsWith("Error redeeming code: The request timed out. / no description")
            || e.Message.EndsWith("Error redeeming code: The network connection was lost. / no description")
            || e.Message.EndsWith("Error contacting userinfo endpoint: Canceled")
            || e.Message.EndsWith("Failed OAuth Login")
            )
        {
            return false;
        }

        // Only HttpStatusCodeException with one of the listed 5xx codes, or 511, and
        // LoginException are reported. For example, 503 gives true and 404 gives false.
        return e switch
        {
            HttpStatusCodeException statusCodeEx when statusCodeEx.StatusCode.HasValue => statusCodeEx.StatusCode switch
            {
                HttpStatusCode.InternalServerError => true,
                HttpStatusCode.NotImplemented => true,
                HttpStatusCode.BadGateway => true,
                HttpStatusCode.ServiceUnavailable => true,
                HttpStatusCode.GatewayTimeout => true,
                HttpStatusCode.HttpVersionNotSupported => true,
                HttpStatusCode.VariantAlsoNegotiates => true,
                HttpStatusCode.InsufficientStorage => true,
                HttpStatusCode.LoopDetected => true,
                HttpStatusCode.NotExtended => true,
                HttpStatusCode.NetworkAuthenticationRequired => true,
                _ => false
            },
            LoginException => true,
            _ => false
        };
    }
}
