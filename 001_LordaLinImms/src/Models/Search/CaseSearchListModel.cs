/*
 * Represents one case in search results. It carries display values such as priority colour,
 * category and icon, plus text fields. Match joins every non-blank text field into one labelled
 * line. MatchingIds exposes only Name as an identity value. MatchingFields lists the same text
 * fields in the same order Match uses.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Models.Search;

public class CaseSearchListModel : BaseSearchListModel
{
    public int PriorityArgbColor { get; set; }

    public MaintenanceCategoryType? CategoryType { get; set; }

    public CaseCategoryIconKind CategoryIconKind { get; set; }

    public string Summary { get; set; }

    public string ExternalNumber { get; set; }

    public string DeviceName { get; set; }

    public string LocationName { get; set; }

    public string DeviceAssetName { get; set; }

    public string PmTaskDeviceName { get; set; }

    public string JobNumber { get; set; }

    /// <summary>
    /// Parts appear in this fixed order, and null or whitespace values are skipped. The result is
    /// empty when all are blank. Summary is the only value that is trimmed, so the others show
    /// their own leading or trailing spaces.
    /// </summary>
    public override string Match
    {
        get
        {
            var list = new List<string>();

            if (!string.IsNullOrWhiteSpace(Summary))
                list.Add($"{AppResources.Summary}: {Summary.Trim()}");

            if (!string.IsNullOrWhiteSpace(ExternalNumber))
                list.Add($"{AppResources.ExternalNumber}: {ExternalNumber}");

            if (!string.IsNullOrWhiteSpace(JobNumber))
                list.Add($"{AppResources.JobNumber}: {JobNumber}");

            if (!string.IsNullOrWhiteSpace(DeviceName))
                list.Add($"{AppResources.SystemElements}: {DeviceName}");

            if (!string.IsNullOrWhiteSpace(LocationName))
                list.Add($"{AppResources.Location}: {LocationName}");

            if (!string.IsNullOrWhiteSpace(DoubleField))
                list.Add($"{DoubleAttributeName}: {DoubleField}");

            if (!string.IsNullOrWhiteSpace(LongField))
                list.Add($"{LongAttributeName}: {LongField}");

            if (!string.IsNullOrWhiteSpace(StringField))
                list.Add($"{StringAttributeName}: {StringField}");

            if (!string.IsNullOrWhiteSpace(FileField))
                list.Add($"{FileAttributeName}: {FileField}");

            // This entry ends in a space. Unlike the asset and device summaries, the device asset
            // and PM task entries follow it.
            if (!string.IsNullOrWhiteSpace(UpdateDescription))
                list.Add($"{AppResources.UpdateComment}: {UpdateDescription} ");

            if (!string.IsNullOrWhiteSpace(DeviceAssetName))
                list.Add($"{AppResources.SystemElementsAsset}: {DeviceAssetName}");

            if (!string.IsNullOrWhiteSpace(PmTaskDeviceName))
                list.Add($"{AppResources.PMTasksSystemElement}: {PmTaskDeviceName}");

            return string.Join(" ", list);
        }
    }

    /// <summary>
    /// Only the case name counts as an identity value here. External and job numbers are searched
    /// as ordinary fields.
    /// </summary>
    public override IEnumerable<string> MatchingIds => [Name];

    /// <summary>
    /// The order matches the order of parts in Match. Entries may be null.
    /// </summary>
    public override IEnumerable<string> MatchingFields =>
    [
        Summary,
        ExternalNumber,
        JobNumber,
        DeviceName,
        LocationName,
        DoubleField,
        LongField,
        StringField,
        FileField,
        UpdateDescription,
        DeviceAssetName,
        PmTaskDeviceName,
    ];

    public CaseSearchListModel(long id, string name) : base(id, name)
    {
    }
}
