
/*
 * Reports the device's geo-location to the server for the signed-in user by running a local create
 * action inside a data action and enqueuing the matching server action. A server rejection is
 * ignored without logging. Local update conflicts are logged and tracked. Any other exception
 * reaches the caller.
 */
namespace LordaLin.Imms.Utilities
{
	using Location = Microsoft.Maui.Devices.Sensors.Location;
    public class UserLocationActionManager(
        IDataActionExecutor dataActionExecutor,
        IFileManager fileManager,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor)
        : EntityActionManager(dataActionExecutor, fileManager, hasUserSession, serverUpdateSnapshotProcessor, eventBus),
            IUserLocationActionManager
    {

        public async Task UpdateGeoLocationAsync(Location location, CancellationToken ct = default)
        {
            // A null location is rejected before any data action starts.
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            try
            {
                // The user id is read from the session when the action is built, so a session must
                // be active when this runs.
                await DataActionExecutor.Run(async (dc, ct) =>
                {
                    return await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateUserGeoLocationUpdateServerAction, CreateUserGeoLocationUpdateSnapshot>(
                        dc,
                        new CreateUserGeoLocationUpdateLocalAction(HasUserSession, FileManager)
                        {
                            UserId = HasUserSession.UserSession.UserId,
                            Location = location
                        },
                        ct: ct);
                }, ct);
            }
            catch (ServerUpdateSnapshotRejectedException)
            {
                // Swallow geo-location update rejection
            }
            catch (Exception exception) when (exception.IsLocalUpdateConflict())
            {
                Logger.LogError(exception, "Failed to update user location");
                exception.TrackError();
            }
        }
    }
}
