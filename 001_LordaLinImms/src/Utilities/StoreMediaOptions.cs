/*
 * Base options class with two media type constants, constructible only by subclasses.
 */
namespace LordaLin.Imms.Utilities;

public class StoreMediaOptions
{
	public const string TypeImage = "public.image";

	public const string TypeMovie = "public.movie";

	protected StoreMediaOptions() { }
}
