/*
 * Describes a drawing set as a search result: its name is the exact-match key, and the location
 * and root device names serve as secondary match fields and as a labeled summary.
 */
namespace LordaLin.Imms.Models.Search;

public class DrawingSetSearchListModel : BaseSearchListModel
{
    public string LocationName { get; set; }
    public string RootDeviceName { get; set; }

    public override string Match
    {
        get
        {
            var match = new List<string>();
            if (!string.IsNullOrWhiteSpace(this.LocationName))
            {
                match.Add(AppResources.Location + ": " + LocationName);
            }

            if (!string.IsNullOrWhiteSpace(this.RootDeviceName))
            {
                match.Add(AppResources.SystemElement + ": " + RootDeviceName);
            }

            // Only non-blank parts appear, joined by single spaces; with both names blank the
            // summary is empty.
            return string.Join(" ", match);
        }
    }

    public override IEnumerable<string> MatchingIds => new List<string>
    {
        Name,
    };

    public override IEnumerable<string> MatchingFields => new List<string>
    {
        LocationName,
        RootDeviceName,
    };

    public DrawingSetSearchListModel(long id, string name) : base(id, name) { }
}
