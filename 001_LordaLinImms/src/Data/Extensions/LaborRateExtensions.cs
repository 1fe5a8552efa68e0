/*
 * Checks whether every labor rate in a collection is marked default.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions
{
    public static class LaborRateExtensions
    {
        public static bool AreAllDefaultLaborRates(this ICollection<LaborRate> rates)
        {
            // Returns true for an empty collection, since All finds no non-default rate.
            return rates.All(it => it.IsDefault);
        }
    }
}
