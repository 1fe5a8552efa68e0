/*
 * Represents one device in search results and is built from a DeviceRecord. Its Id and base Name
 * come from that record, and the name is resolved through DisplayName. Extra values are set
 * through init-only properties. Match joins the description, type, custom attribute values, a
 * combined asset entry and the update description into one labelled line. The name, a matching
 * name and the UUID are exposed as identity values.
 */
namespace LordaLin.Imms.Models.Search;

public class DeviceSearchListModel(DeviceSearchListModel.DeviceRecord device) : BaseSearchListModel(device.Id, device.ResolveName)
{
    public DeviceRecord Device { get; } = device;

    /// <summary>
    /// Listed in MatchingIds but never shown in Match.
    /// </summary>
    public string MatchingName { get; init; }

    public string Uuid { get; init; }

    public string Description { get; init; }

    public string DeviceType { get; init; }

    public string AssetName { get; init; }

    public string AssetTag { get; init; }

    public string AssetNumber { get; init; }

    /// <summary>
    /// Set when the latest state behavior of the matched custom field's type attribute hides it.
    /// </summary>
    public bool VisibilityHidden { get; set; }

    public override string Match
    {
        get
        {
            var list = new List<string>();

            if (!string.IsNullOrWhiteSpace(Description))
                list.Add($"{AppResources.Description}: {Description}");

            if (!string.IsNullOrWhiteSpace(DeviceType))
                list.Add($"{AppResources.Type}: {DeviceType}");

            if (!string.IsNullOrWhiteSpace(DoubleField))
                list.Add($"{DoubleAttributeName}: {DoubleField}");

            if (!string.IsNullOrWhiteSpace(LongField))
                list.Add($"{LongAttributeName}: {LongField}");

            if (!string.IsNullOrWhiteSpace(StringField))
                list.Add($"{StringAttributeName}: {StringField}");

            if (!string.IsNullOrWhiteSpace(FileField))
                list.Add($"{FileAttributeName}: {FileField}");

            // The asset values are gathered first so they form one entry and not three. For
            // example, AssetName "Pump", a blank tag and AssetNumber "42" give "<asset label>:
            // Pump, 42".
            List<string> assetParts = [];

            if (!string.IsNullOrWhiteSpace(AssetName))
                assetParts.Add(AssetName);

            if (!string.IsNullOrWhiteSpace(AssetTag))
                assetParts.Add(AssetTag);

            if (!string.IsNullOrWhiteSpace(AssetNumber))
                assetParts.Add(AssetNumber);

            // Without this check, an entry with only a label would be added when all three asset
            // values are blank.
            if (assetParts.Count > 0)
                list.Add($"{AppResources.Asset}: {string.Join(", ", assetParts)}");

            if (!string.IsNullOrWhiteSpace(UpdateDescription))
                list.Add($"{AppResources.UpdateComment}: {UpdateDescription} ");

            return string.Join(" ", list);
        }
    }

    /// <summary>
    /// Entries may be null, for example when MatchingName or Uuid was never set.
    /// </summary>
    public override IEnumerable<string> MatchingIds => [Name, MatchingName, Uuid];

    /// <summary>
    /// AssetNumber comes before AssetTag here, while Match joins the tag before the number.
    /// </summary>
    public override IEnumerable<string> MatchingFields =>
    [
        Description,
        DeviceType,
        DoubleField,
        LongField,
        StringField,
        FileField,
        UpdateDescription,
        AssetName,
        AssetNumber,
        AssetTag,
    ];

    public class DeviceRecord
    {
        public long Id { get; set; }

        public string Uuid { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string MaterializedPath { get; set; }

        /// <summary>
        /// For example, DisplayName "Boiler" and Name "B-1" give "Boiler (B-1)". A blank
        /// DisplayName gives Name alone.
        /// </summary>
        public string ResolveName =>
            !string.IsNullOrWhiteSpace(DisplayName) ? $"{DisplayName} ({Name})" : Name;
    }
}
