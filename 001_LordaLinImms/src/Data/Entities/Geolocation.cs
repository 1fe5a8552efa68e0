/*
 * Holds an optional owned latitude/longitude pair, set through SetProperty.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities;

[Owned]
public class Geolocation : DataComponent
{
	private float? latitude;
	private float? longitude;

	/// <summary>
	/// Either coordinate may be null.
	/// </summary>
	public float? Latitude { get => latitude; set => SetProperty(ref latitude, value); }

	public float? Longitude { get => longitude; set => SetProperty(ref longitude, value); }

	/// <summary>
	/// A null coordinate fails its range pattern, so both must be set and in range.
	/// </summary>
	public bool IsValid => latitude is >= -90 and <= 90 && longitude is >= -180 and <= 180;
}
