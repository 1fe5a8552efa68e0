/*
 * Snapshot and server action for sending a request log entry. CommitUpdates only posts the action
 * to the Log endpoint and ignores the response, with no local data read or written.
 */
namespace LordaLin.Imms.Actions;

public sealed class CreateRequestLogSnapshot : EntityUpdateSnapshot<RequestLogCreate>
{
	public string? ActionDescription { get; set; }

	/// <summary>
	/// A null ActionDescription is concatenated as empty, giving just "Log -- ".
	/// </summary>
	public override string Description => "Log -- " + ActionDescription;
}

public sealed class CreateRequestLogAction : EntityUpdateServerAction<CreateRequestLogSnapshot>
{
	public CreateRequestLogAction(
		IFileManager fileManager,
		IEventBus eventBus,
		IHasUserSession hasUserSession,
		INetworkStatusMonitor networkStatusMonitor)
		: base(fileManager, eventBus, hasUserSession, networkStatusMonitor)
	{
	}

	protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct) => await client.Log.Log(Snapshot.Action, ct);

	protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client) => client.Log.NewLogRequest(Snapshot.Action);
}
