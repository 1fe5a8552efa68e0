/*
 * Translates an InternationalRegion value into a display name and two-letter abbreviation held in
 * an InternationalRegionEntry. A fixed table, built once when the type initializes, supplies 68
 * entries. There are 55 keys prefixed Usa, covering the 50 states plus DC, Guam, Puerto Rico, the
 * US Virgin Islands and the Northern Mariana Islands. There are also 13 keys prefixed Can for
 * Canadian provinces and territories. GetEntry is the only member that reads the table, and it
 * supplies the shared InternationalRegionEntry.Unknown as the fallback for regions not in it.
 */
using System.Collections.Generic;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Client.Utilities;

public static class InternationalRegionMapper
{
    /// <summary>
    /// The collection initializer calls Add for each pair, so a repeated key would throw
    /// ArgumentException while the type initializes, and every later use of the class would then
    /// fail with TypeInitializationException. Within this class the dictionary is only read after
    /// construction, by GetEntry. All 68 abbreviations differ, so an abbreviation alone identifies
    /// one entry here. The Québec name contains an accented é, and entry equality uses ordinal
    /// string comparison, so a plain "Quebec" will not match it.
    /// </summary>
    private static readonly Dictionary<InternationalRegion, InternationalRegionEntry> InternationalRegions = new()
    {
        {
            InternationalRegion.UsaAl, new InternationalRegionEntry("Alabama", "AL")
        },
        {
            InternationalRegion.UsaAk, new InternationalRegionEntry("Alaska", "AK")
        },
        {
            InternationalRegion.UsaAz, new InternationalRegionEntry("Arizona", "AZ")
        },
        {
            InternationalRegion.UsaAr, new InternationalRegionEntry("Arkansas", "AR")
        },
        {
            InternationalRegion.UsaCa, new InternationalRegionEntry("California", "CA")
        },
        {
            InternationalRegion.UsaCo, new InternationalRegionEntry("Colorado", "CO")
        },
        {
            InternationalRegion.UsaCt, new InternationalRegionEntry("Connecticut", "CT")
        },
        {
            InternationalRegion.UsaDe, new InternationalRegionEntry("Delaware", "DE")
        },
        {
            InternationalRegion.UsaFl, new InternationalRegionEntry("Florida", "FL")
        },
        {
            InternationalRegion.UsaGa, new InternationalRegionEntry("Georgia", "GA")
        },
        {
            InternationalRegion.UsaHi, new InternationalRegionEntry("Hawaii", "HI")
        },
        {
            InternationalRegion.UsaId, new InternationalRegionEntry("Idaho", "ID")
        },
        {
            InternationalRegion.UsaIl, new InternationalRegionEntry("Illinois", "IL")
        },
        {
            InternationalRegion.UsaIn, new InternationalRegionEntry("Indiana", "IN")
        },
        {
            InternationalRegion.UsaIa, new InternationalRegionEntry("Iowa", "IA")
        },
        {
            InternationalRegion.UsaKs, new InternationalRegionEntry("Kansas", "KS")
        },
        {
            InternationalRegion.UsaKy, new InternationalRegionEntry("Kentucky", "KY")
        },
        {
            InternationalRegion.UsaLa, new InternationalRegionEntry("Louisiana", "LA")
        },
        {
            InternationalRegion.UsaMe, new InternationalRegionEntry("Maine", "ME")
        },
        {
            InternationalRegion.UsaMd, new InternationalRegionEntry("Maryland", "MD")
        },
        {
            InternationalRegion.UsaMa, new InternationalRegionEntry("Massachusetts", "MA")
        },
        {
            InternationalRegion.UsaMi, new InternationalRegionEntry("Michigan", "MI")
        },
        {
            InternationalRegion.UsaMn, new InternationalRegionEntry("Minnesota", "MN")
        },
        {
            InternationalRegion.UsaMs, new InternationalRegionEntry("Mississippi", "MS")
        },
        {
            InternationalRegion.UsaMo, new InternationalRegionEntry("Missouri", "MO")
        },
        {
            InternationalRegion.UsaMt, new InternationalRegionEntry("Montana", "MT")
        },
        {
            InternationalRegion.UsaNe, new InternationalRegionEntry("Nebraska", "NE")
        },
        {
            InternationalRegion.UsaNv, new InternationalRegionEntry("Nevada", "NV")
        },
        {
            InternationalRegion.UsaNh, new InternationalRegionEntry("New Hampshire", "NH")
        },
        {
            InternationalRegion.UsaNj, new InternationalRegionEntry("New Jersey", "NJ")
        },
        {
            InternationalRegion.UsaNm, new InternationalRegionEntry("New Mexico", "NM")
        },
        {
            InternationalRegion.UsaNy, new InternationalRegionEntry("New York", "NY")
        },
        {
            InternationalRegion.UsaNc, new InternationalRegionEntry("North Carolina", "NC")
        },
        {
            InternationalRegion.UsaNd, new InternationalRegionEntry("North Dakota", "ND")
        },
        {
            InternationalRegion.UsaOh, new InternationalRegionEntry("Ohio", "OH")
        },
        {
            InternationalRegion.UsaOk, new InternationalRegionEntry("Oklahoma", "OK")
        },
        {
            InternationalRegion.UsaOr, new InternationalRegionEntry("Oregon", "OR")
        },
        {
            InternationalRegion.UsaPa, new InternationalRegionEntry("Pennsylvania", "PA")
        },
        {
            InternationalRegion.UsaRi, new InternationalRegionEntry("Rhode Island", "RI")
        },
        {
            InternationalRegion.UsaSc, new InternationalRegionEntry("South Carolina", "SC")
        },
        {
            InternationalRegion.UsaSd, new InternationalRegionEntry("South Dakota", "SD")
        },
        {
            InternationalRegion.UsaTn, new InternationalRegionEntry("Tennessee", "TN")
        },
        {
            InternationalRegion.UsaTx, new InternationalRegionEntry("Texas", "TX")
        },
        {
            InternationalRegion.UsaUt, new InternationalRegionEntry("Utah", "UT")
        },
        {
            InternationalRegion.UsaVt, new InternationalRegionEntry("Vermont", "VT")
        },
        {
            InternationalRegion.UsaVa, new InternationalRegionEntry("Virginia", "VA")
        },
        {
            InternationalRegion.UsaWa, new InternationalRegionEntry("Washington", "WA")
        },
        {
            InternationalRegion.UsaWv, new InternationalRegionEntry("West Virginia", "WV")
        },
        {
            InternationalRegion.UsaWi, new InternationalRegionEntry("Wisconsin", "WI")
        },
        {
            InternationalRegion.UsaWy, new InternationalRegionEntry("Wyoming", "WY")
        },
        {
            InternationalRegion.UsaDc, new InternationalRegionEntry("District of Columbia", "DC")
        },
        {
            InternationalRegion.UsaGu, new InternationalRegionEntry("Guam", "GU")
        },
        {
            InternationalRegion.UsaPr, new InternationalRegionEntry("Puerto Rico", "PR")
        },
        {
            InternationalRegion.UsaVi, new InternationalRegionEntry("US Virgin Islands", "VI")
        },
        {
            InternationalRegion.UsaMp, new InternationalRegionEntry("Northern Mariana Islands", "MP")
        },
        {
            InternationalRegion.CanAb, new InternationalRegionEntry("Alberta", "AB")
        },
        {
            InternationalRegion.CanBc, new InternationalRegionEntry("British Columbia", "BC")
        },
        {
            InternationalRegion.CanMb, new InternationalRegionEntry("Manitoba", "MB")
        },
        {
            InternationalRegion.CanNb, new InternationalRegionEntry("New Brunswick", "NB")
        },
        {
            InternationalRegion.CanNl, new InternationalRegionEntry("Newfoundland and Labrador", "NL")
        },
        {
            InternationalRegion.CanNt, new InternationalRegionEntry("Northwest Territories", "NT")
        },
        {
            InternationalRegion.CanNs, new InternationalRegionEntry("Nova Scotia", "NS")
        },
        {
            InternationalRegion.CanNu, new InternationalRegionEntry("Nunavut", "NU")
        },
        {
            InternationalRegion.CanOn, new InternationalRegionEntry("Ontario", "ON")
        },
        {
            InternationalRegion.CanPe, new InternationalRegionEntry("Prince Edward Island", "PE")
        },
        {
            InternationalRegion.CanQc, new InternationalRegionEntry("Québec", "QC")
        },
        {
            InternationalRegion.CanSk, new InternationalRegionEntry("Saskatchewan", "SK")
        },
        {
            InternationalRegion.CanYt, new InternationalRegionEntry("Yukon Territory", "YT")
        }
    };

    /// <summary>
    /// Example: GetEntry(InternationalRegion.CanQc) gives Name "Québec" and Abbreviated "QC", and
    /// GetEntry(InternationalRegion.UsaDc) gives "District of Columbia" and "DC". A region with no
    /// row, such as an integer cast to InternationalRegion that names no member, gets Unknown. Both
    /// Name and Abbreviated of Unknown come from AppResources.Unknown.
    /// </summary>
    public static InternationalRegionEntry GetEntry(InternationalRegion internationalRegion)
    {
        // Because entries use value equality, comparing a result with
        // InternationalRegionEntry.Unknown through Equals tells whether the region was unmapped. A
        // real entry equals Unknown only if its strings match the Unknown resource text.
        return InternationalRegions.GetOrDefault(internationalRegion, InternationalRegionEntry.Unknown);
    }
}
