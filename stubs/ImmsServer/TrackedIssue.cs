// Stand-in for the issue tracker that feedback is sent to (Jira Cloud REST v3): one issue with its fields and attachments.
using LordaLin.Imms.Utilities;

namespace ImmsServer;

/// <summary>An issue as created (the client's own request fields) and the files attached to it.</summary>
public sealed class TrackedIssue
{
    public string Id { get; init; }
    public string Key { get; init; }
    public JiraIssueCreateFields Fields { get; init; }
    public List<StoredFile> Attachments { get; } = [];
}
