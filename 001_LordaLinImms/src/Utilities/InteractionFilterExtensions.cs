/*
 * Answers a filter interaction by running its population data through the exclusions and operator,
 * wrapping each match in a FilterResult, and yielding a single default value when nothing matches.
 */
using System.Linq;
using System.Reactive.Linq;

namespace LordaLin.Imms.Utilities;

public static class InteractionFilterExtensions
{
    public static IObservable<FilterResult<T1>> HandleFilteredQuery<T1, T2>(this Interaction<(IEnumerable<string> Exclusions, FilterOperator Operator, T2 PopulationData), FilterResult<T1>?> interaction, Func<T2, string, bool>? compare = null)
    {
        ArgumentNullException.ThrowIfNull(interaction);

        // The fallback uses object.Equals, so an item matches only when it equals the string
        // itself.
        static bool DefaultCompare(T2 x, string y) => Equals(x, y);
        var cmp = compare ?? DefaultCompare;

        return interaction.SelectMany(args => args.PopulationData.HandleFilteredQuery(args.Exclusions, args.Operator, cmp)
                .Select(item => new FilterResult<T1>(item))
                .DefaultIfEmpty());
    }
}
