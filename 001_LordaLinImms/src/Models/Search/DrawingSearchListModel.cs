/*
 * Builds search-result text for a drawing: the name is the exact-match key, while the drawing set,
 * location and root device names serve both as secondary match fields and as a labeled summary
 * line.
 */
namespace LordaLin.Imms.Models.Search;

/// <summary>
/// Lightweight drawing row for search and browse (id, name, drawing set, location, and system-element breadcrumb).
/// </summary>
public class DrawingSearchListModel : BaseSearchListModel
{
    public DrawingSearchListModel(long id, string name) : base(id, name) { }

    public string DrawingSetName { get; init; }
    public string LocationName { get; init; }
    public string RootDeviceName { get; init; }

    public override string Match
    {
        get
        {
            var parts = new List<string>();
            // Blank parts are dropped and the rest joined by one space; e.g. set name "A" and
            // location "B" with no device give "<DrawingSet label>: A <Location label>: B".
            if (!string.IsNullOrWhiteSpace(DrawingSetName)) parts.Add(AppResources.DrawingSet + ": " + DrawingSetName);
            if (!string.IsNullOrWhiteSpace(LocationName)) parts.Add(AppResources.Location + ": " + LocationName);
            if (!string.IsNullOrWhiteSpace(RootDeviceName)) parts.Add(AppResources.SystemElement + ": " + RootDeviceName);
            return string.Join(" ", parts);
        }
    }

    public override IEnumerable<string> MatchingIds => new List<string> { Name };

    public override IEnumerable<string> MatchingFields => new List<string>
    {
        DrawingSetName,
        LocationName,
        RootDeviceName,
    };
}
