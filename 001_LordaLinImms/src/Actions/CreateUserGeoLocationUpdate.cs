/*
 * Records the device's current location on the local user. It builds a
 * UserCurrentGeolocationUpdate action carrying only the user's server ID and the new geolocation.
 * Location must be set before Execute. The user is tracked as updated before it is changed, then
 * the update records are saved and returned with the action.
 */
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;
namespace LordaLin.Imms.Actions;

using Location = Microsoft.Maui.Devices.Sensors.Location;

public class CreateUserGeoLocationUpdateSnapshot : EntityUpdateSnapshot<UserCurrentGeolocationUpdate>
{
	/// <summary>
	/// Null-conditional access lets Description work on a snapshot whose action or entity is unset.
	/// </summary>
	public override string Description => $"User: {Action?.Entity?.FullName} with ID: {Action?.Entity?.Id}, geo location updated";
}

public class CreateUserGeoLocationUpdateLocalAction : EntityUpdateLocalAction<CreateUserGeoLocationUpdateSnapshot>
{
	public CreateUserGeoLocationUpdateLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : base(hasUserSession, fileManager)
	{
	}

	/// <summary>
	/// Defaults to null despite the non-null type; Execute throws if it is still unset.
	/// </summary>
	public Location Location { get; set; } = null!;

	/// <summary>
	/// Latitude and longitude are narrowed from double to float. A user without SyncId throws at
	/// the non-null Value access, after tracking but before any record is saved.
	/// </summary>
	public override async Task<CreateUserGeoLocationUpdateSnapshot> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc, nameof(dc));
		if (Location == null)
		{
			throw new InvalidOperationException("location == null");
		}

		// Load entities
		User user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException("user");

		// Create a new instance of the data mapper
		DataMapper mapper = new();

		// -- CORE UPDATES --
		// Update user
		TrackChanges(EntityUpdateType.Update, user);

		// CurrentGeolocation
		user.CurrentGeolocation = new CurrentGeolocation()
		{
			Geolocation = new Geolocation()
			{
				Latitude = Convert.ToSingle(Location.Latitude),
				Longitude = Convert.ToSingle(Location.Longitude),
			},
			Reported = DateTime.Now
		};

		// -- CREATE ENTITY UPDATE --
		// Update entity
		User_MDTO userEntity = new()
		{
			Id = user.SyncId!.Value,
			CurrentGeolocation = mapper.Map<CurrentGeolocation_DTO>(user.CurrentGeolocation)
		};

		// Create the user update action
		UserCurrentGeolocationUpdate userCurrentGeolocationUpdate = new()
		{
			ActionId = Guid.NewGuid().ToString(),
			SkipDependencies = true,
			Entity = userEntity
		};

		// Save all update records
		await SaveUpdateRecordsAsync(dc, ct);

		return new()
		{
			Action = userCurrentGeolocationUpdate,
			Updates = UpdateRecords.Values.ToImmutableHashSet()
		};
	}
}
