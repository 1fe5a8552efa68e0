// Stand-in for the issue tracker that feedback is sent to: the Jira Cloud REST v3 calls of JiraFeedbackClient under /jira.
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using LordaLin.Imms.Utilities;

namespace ImmsServer;

/// <summary>
/// /jira/rest/api/3/issue (create), …/issue/{key} (read id, key, self) and …/issue/{key}/attachments
/// (multipart parts named "file", with the X-Atlassian-Token header); all need the tracker's account.
/// </summary>
public static class TrackerEndpoints
{
    public static void Map(WebApplication app)
    {
        var api = app.MapGroup("jira/rest/api/3").AddEndpointFilter(async (context, next) =>
            context.HttpContext.RequestServices.GetRequiredService<IssueTracker>().Accepts(context.HttpContext.Request.Headers.Authorization)
                ? await next(context)
                : Results.StatusCode(StatusCodes.Status401Unauthorized));
        api.MapPost("issue", async (HttpRequest request, IssueTracker tracker) =>
        {
            var body = await JsonSerializer.DeserializeAsync<JiraIssueCreateRequest>(request.Body, JsonSerializerOptions.Web);
            if (body?.Fields?.Project?.Key is null || string.IsNullOrEmpty(body.Fields.Summary) || body.Fields.IssueType?.Name is null)
                return Results.BadRequest(new { errorMessages = new[] { "project, summary and issuetype are required" } });
            return Results.Json(Reply(request, tracker.Create(body.Fields)), statusCode: StatusCodes.Status201Created);
        });
        // Jira's GET issue also returns the issue's fields, but this stub answers with id, key and
        // self only.
        api.MapGet("issue/{key}", (string key, HttpRequest request, IssueTracker tracker) =>
            tracker.Find(key) is TrackedIssue issue ? Results.Json(Reply(request, issue)) : Results.NotFound());
        api.MapPost("issue/{key}/attachments", async (string key, HttpRequest request, IssueTracker tracker) =>
        {
            if (request.Headers["X-Atlassian-Token"] != "no-check")
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            if (tracker.Find(key) is not TrackedIssue issue)
                return Results.NotFound();
            var form = await request.ReadFormAsync();
            var stored = new List<object>();
            foreach (IFormFile file in form.Files.GetFiles("file"))
            {
                using var buffer = new MemoryStream();
                await file.CopyToAsync(buffer);
                var kept = new StoredFile { Name = file.FileName, ContentType = file.ContentType, Content = buffer.ToArray() };
                tracker.Attach(issue, kept);
                // Jira's reply for each attachment also carries its id, self, author, creation
                // time and content link, but this stub returns only filename, size and mimeType.
                stored.Add(new { filename = kept.Name, size = kept.Content.Length, mimeType = kept.ContentType });
            }
            return Results.Json(stored);
        }).DisableAntiforgery();
    }

    private static JiraIssueResponse Reply(HttpRequest request, TrackedIssue issue) =>
        new() { Id = issue.Id, Key = issue.Key, Self = $"{request.Scheme}://{request.Host}/jira/rest/api/3/issue/{issue.Id}" };
}
