/*
 * Describes a location as a search result: the name is the exact-match key, while description,
 * type name, both address lines and zip code serve as secondary match fields and as a labeled
 * summary.
 */
namespace LordaLin.Imms.Models.Search;

public class LocationSearchListModel : BaseSearchListModel
{
    public string Description { get; set; }
    public string Address1 { get; set; }
    public string Address2 { get; set; }
    public string ZipCode { get; set; }
    public string TypeName { get; set; }

    /// <summary>
    /// Parts are emitted in a fixed order (description, type, address lines, zip), which differs
    /// from the order of MatchingFields.
    /// </summary>
    public override string Match
    {
        get
        {
            var match = new List<string>();
            if (!string.IsNullOrWhiteSpace(this.Description))
            {
                match.Add(AppResources.Description + ": " + Description);
            }

            if (!string.IsNullOrWhiteSpace(this.TypeName))
            {
                match.Add(AppResources.Type + ": " + TypeName);
            }

            if (!string.IsNullOrWhiteSpace(this.Address1))
            {
                match.Add(AppResources.AddressOne + ": " + Address1);
            }

            if (!string.IsNullOrWhiteSpace(this.Address2))
            {
                match.Add(AppResources.AddressTwo + ": " + Address2);
            }

            if (!string.IsNullOrWhiteSpace(this.ZipCode))
            {
                match.Add(AppResources.Zip + ": " + ZipCode);
            }

            return string.Join(" ", match);
        }
    }

    public override IEnumerable<string> MatchingIds => new List<string>
    {
        Name,
    };

    /// <summary>
    /// Blank or null entries stay in this list; HasExactMatchingFields skips null or empty ones, so
    /// they never match a query.
    /// </summary>
    public override IEnumerable<string> MatchingFields => new List<string>
    {
        Description,
        Address1,
        Address2,
        ZipCode,
        TypeName,
    };

    public LocationSearchListModel(long id, string name) : base(id, name) { }
}
