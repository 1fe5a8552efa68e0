/*
 * Base for queued feedback actions: it rejects a null file manager at construction, holds the
 * feedback job id and remote issue key, and leaves Commit to subclasses.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Queue;

public abstract class FeedbackAction : IFeedbackAction
{
	protected FeedbackAction(IFileManager fileManager)
	{
		FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
	}
	
	public long FeedbackJobId { get; set; }

	public string RemoteIssueKey { get; protected set; } = null!;

	protected IFileManager FileManager { get; }

	public abstract Task Commit(DataContext dc, CancellationToken ct = default);
}
