/*
 * Represents one asset in search results. It holds the asset's identifying and descriptive values
 * and builds from them a one-line summary of every value that has text. Each part of the summary
 * is labelled with a resource string or with the custom attribute's name. Identity values and the
 * other searchable values are exposed as two separate sequences, so code using the base type can
 * weigh them differently.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models.Search;

public class AssetSearchListModel : BaseSearchListModel
{
    public string Tag { get; set; }

    public string SerialNum { get; set; }

    public string CostCode { get; set; }

    public string Job { get; set; }

    public string ModelName { get; set; }

    public string ModelClearName { get; set; }

    public string ModelTypeName { get; set; }

    /// <summary>
    /// Each value that is null or whitespace is skipped, and the parts keep this fixed order. For
    /// example, Tag "A1" and SerialNum "S9" with nothing else set give "&lt;tag label&gt;: A1
    /// &lt;serial label&gt;: S9". If no value is set, the result is empty.
    /// </summary>
    public override string Match
    {
        get
        {
            var list = new List<string>();

            if (!string.IsNullOrWhiteSpace(Tag))
                list.Add($"{AppResources.Tag}: {Tag}");

            if (!string.IsNullOrWhiteSpace(SerialNum))
                list.Add($"{AppResources.SerialNumber}: {SerialNum}");

            if (!string.IsNullOrWhiteSpace(CostCode))
                list.Add($"{AppResources.CostCode}: {CostCode}");

            if (!string.IsNullOrWhiteSpace(Job))
                list.Add($"{AppResources.Job}: {Job}");

            // Produces at most one model entry and prefers ModelName. For example, a blank
            // ModelName and ModelClearName "X" give "<model label>: X".
            if (!string.IsNullOrWhiteSpace(ModelName) || !string.IsNullOrWhiteSpace(ModelClearName))
                list.Add($"{AppResources.Model}: {(!string.IsNullOrWhiteSpace(ModelName) ? ModelName : ModelClearName)}");

            if (!string.IsNullOrWhiteSpace(ModelTypeName))
                list.Add($"{AppResources.ModelType}: {ModelTypeName}");

            if (!string.IsNullOrWhiteSpace(DoubleField))
                list.Add($"{DoubleAttributeName}: {DoubleField}");

            if (!string.IsNullOrWhiteSpace(LongField))
                list.Add($"{LongAttributeName}: {LongField}");

            if (!string.IsNullOrWhiteSpace(StringField))
                list.Add($"{StringAttributeName}: {StringField}");

            if (!string.IsNullOrWhiteSpace(FileField))
                list.Add($"{FileAttributeName}: {FileField}");

            // This entry ends in a space, so when it is present the joined result ends with one.
            if (!string.IsNullOrWhiteSpace(UpdateDescription))
                list.Add($"{AppResources.UpdateComment}: {UpdateDescription} ");

            return string.Join(" ", list);
        }
    }

    /// <summary>
    /// Name comes from the base constructor. Any of the three entries may be null.
    /// </summary>
    public override IEnumerable<string> MatchingIds => [Name, Tag, SerialNum];

    public override IEnumerable<string> MatchingFields =>
    [
        CostCode,
        Job,
        ModelName,
        ModelClearName,
        ModelTypeName,
        DoubleField,
        LongField,
        StringField,
        FileField,
        UpdateDescription,
    ];

    public AssetSearchListModel(long id, string name) : base(id, name)
    {
    }
}
