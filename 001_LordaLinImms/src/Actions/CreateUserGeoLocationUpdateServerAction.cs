/*
 * Sends the snapshot's geolocation action to the User geolocation endpoint. The response is not
 * used and no local data is written.
 */
namespace LordaLin.Imms.Actions;

public class CreateUserGeoLocationUpdateServerAction : EntityUpdateServerAction<CreateUserGeoLocationUpdateSnapshot>
{
	public CreateUserGeoLocationUpdateServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor)
		: base(fileManager, eventBus, hasUserSession, networkStatusMonitor)
	{
	}

	/// <summary>
	/// The server ID in the action comes from the local action's SyncId.
	/// </summary>
	protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct) => await client.User.UpdateGeolocation(Snapshot.Action, ct);

	protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client) => client.User.NewUpdateGeolocationRequest(this.Snapshot.Action);
}
