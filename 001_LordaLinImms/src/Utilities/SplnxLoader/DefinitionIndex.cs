/*
 * Builds a dictionary of definitions keyed by ID. A null source throws, and for duplicate IDs the
 * first item wins.
 */
namespace LordaLin.Imms.Utilities.SplnxLoader;

internal static class DefinitionIndex
{
	public static Dictionary<int, TValue> ById<TValue>(
		this IEnumerable<TValue> source,
		Func<TValue, int> idSelector)
	{
		ArgumentNullException.ThrowIfNull(source);

		var dict = new Dictionary<int, TValue>();

		foreach (var item in source) dict.TryAdd(idSelector(item), item);

		return dict;
	}
}
