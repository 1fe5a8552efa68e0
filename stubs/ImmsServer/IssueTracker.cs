// Stand-in for the issue tracker that feedback is sent to (Jira Cloud REST v3): the issues it holds and the account it accepts.
using System.Text;

namespace ImmsServer;

/// <summary>
/// Issues keyed PROJECT-n, created for the account of the "Tracker" setting (user and API token,
/// sent as basic authentication), each with its attachments.
/// </summary>
public sealed class IssueTracker(string user, string token)
{
    private readonly object gate = new();
    private readonly List<TrackedIssue> issues = [];

    public IReadOnlyList<TrackedIssue> Issues { get { lock (gate) return issues.ToList(); } }

    /// <summary>Whether an Authorization header carries the tracker's account.</summary>
    public bool Accepts(string authorization) =>
        authorization == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{token}"));

    public TrackedIssue Create(LordaLin.Imms.Utilities.JiraIssueCreateFields fields)
    {
        lock (gate)
        {
            int number = issues.Count(i => i.Fields.Project.Key == fields.Project.Key) + 1;
            var issue = new TrackedIssue { Id = (10000 + issues.Count + 1).ToString(System.Globalization.CultureInfo.InvariantCulture), Key = $"{fields.Project.Key}-{number}", Fields = fields };
            issues.Add(issue);
            return issue;
        }
    }

    public TrackedIssue Find(string keyOrId)
    {
        lock (gate)
            return issues.FirstOrDefault(i => i.Key == keyOrId || i.Id == keyOrId);
    }

    public void Attach(TrackedIssue issue, StoredFile file)
    {
        lock (gate)
            issue.Attachments.Add(file);
    }
}
