/*
 * Describes a disposable client that fetches and creates Jira issues and uploads file attachments
 * to an issue by its key, with each call cancellable through its token.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions;

namespace LordaLin.Imms.Utilities
{
    public interface IJiraFeedbackClient : IDisposable
    {
        Task<JiraIssueResponse> GetIssueAsync(string issueKey, CancellationToken ct = default);
        Task<JiraIssueResponse> CreateIssueAsync(JiraIssueCreateRequest request, CancellationToken ct = default);
        Task AttachFilesAsync(string issueKey, IEnumerable<JiraAttachment> attachments, CancellationToken ct = default);
    }
}
