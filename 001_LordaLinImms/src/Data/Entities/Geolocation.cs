using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Stored as part of the owning entity's row, not as a table of its own.
/// </summary>
[Owned]
public class Geolocation : DataComponent
{
	private float? latitude;
	private float? longitude;

	/// <summary>
	/// Both coordinates are nullable but marked Required, so validation rejects a null value.
	/// </summary>
	[Required]
	public float? Latitude { get => latitude; set => SetProperty(ref latitude, value); }

	[Required]
	public float? Longitude { get => longitude; set => SetProperty(ref longitude, value); }

	/// <summary>
	/// A null coordinate fails these range patterns, so an unset location is never valid. The
	/// bounds are inclusive, which means -90 and 180 both pass.
	/// </summary>
	public bool IsValid => latitude is >= -90 and <= 90 && longitude is >= -180 and <= 180;
}
