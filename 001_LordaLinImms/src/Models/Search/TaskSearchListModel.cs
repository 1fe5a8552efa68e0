/*
 * Describes a task as a search result, with a Type flag set to PmTask or DeviceTask by two sealed
 * subclasses that do nothing else. The summary joins device, asset, file and update-comment text
 * with attribute name and value pairs inherited from the base class. The name alone is the
 * exact-match key, and the other text fields are the secondary match fields.
 */
namespace LordaLin.Imms.Models.Search;

public enum TaskSearchObjectType
{
    /// <summary>
    /// PmTask is 0, the enum default, so a TaskSearchListModel built directly reports PmTask until
    /// Type is set.
    /// </summary>
    PmTask = 0,
    DeviceTask = 1,
}

public class TaskSearchListModel : BaseSearchListModel
{
    public TaskSearchObjectType Type { get; set; }

    public string DeviceName { get; set; }

    public string AssetName { get; set; }
    public string AssetTag { get; set; }
    public string AssetSerialNum { get; set; }
    public string FileName { get; set; }
    
    public override string Match
    {
        get
        {
            var match = new List<string>();
            if (!string.IsNullOrWhiteSpace(this.DeviceName))
            {
                match.Add(AppResources.SystemElements + ": " + DeviceName);
            }

            // One combined asset part is added when any of name, tag or serial number is
            // non-blank; e.g. tag "T1" alone yields the Asset label followed by " <Tag label>:
            // T1", with no colon after Asset.
            if (!string.IsNullOrWhiteSpace(this.AssetName) || !string.IsNullOrWhiteSpace(this.AssetTag) || !string.IsNullOrWhiteSpace(this.AssetSerialNum))
            {
                match.Add(
                    AppResources.Asset +
                    (!string.IsNullOrEmpty(AssetName) ? ": " + AssetName : String.Empty) +
                    ((!string.IsNullOrWhiteSpace(AssetTag)) ? " " + AppResources.Tag + ": " + AssetTag : String.Empty) +
                    ((!string.IsNullOrWhiteSpace(AssetSerialNum)) ? " " + AppResources.SerialNumber + ": " + AssetSerialNum : String.Empty)
                );
            }

            if (!string.IsNullOrWhiteSpace(this.FileName))
            {
                match.Add(AppResources.FormFile + ": " + FileName);
            }

            // Attribute parts use the attribute's own name as label rather than a resource string,
            // so each pair reads "<attribute name>: <value>".
            if (!string.IsNullOrWhiteSpace(this.DoubleField))
            {
                match.Add(DoubleAttributeName + ": " + DoubleField);
            }

            if (!string.IsNullOrWhiteSpace(this.LongField))
                {
                    match.Add(LongAttributeName + ": " + LongField);
                }

            if (!string.IsNullOrWhiteSpace(this.StringField))
                {
                    match.Add(StringAttributeName + ": " + StringField);
                }

            if (!string.IsNullOrWhiteSpace(this.FileField))
                {
                    match.Add(FileAttributeName + ": " + FileField);
                }

            if (!string.IsNullOrWhiteSpace(this.UpdateDescription))
            {
                match.Add(AppResources.UpdateComment + ": " + UpdateDescription + " ");
            }
            
            return string.Join(" ", match);
        }
    }

    public override IEnumerable<string> MatchingIds => new List<string>
    {
        Name,
    };
    
    /// <summary>
    /// Ten fields, including the inherited attribute values; null entries are kept and ignored by
    /// the exact-field check.
    /// </summary>
    public override IEnumerable<string> MatchingFields => new List<string>
    {
        DeviceName,
        AssetName,
        AssetTag,
        AssetSerialNum,
        FileName,
        StringField,
        LongField,
        DoubleField,
        FileField,
        UpdateDescription,
    };

    public TaskSearchListModel(long id, string name) : base(id, name) { }
}

/// <summary>
/// Alias for PM tasks used in search UI and strategies. Same shape as <see cref="TaskSearchListModel"/>.
/// </summary>
public sealed class PmTaskSearchListModel : TaskSearchListModel
{
    /// <summary>
    /// Fixes Type to PmTask at construction; the property stays settable, so callers can still
    /// change it.
    /// </summary>
    public PmTaskSearchListModel(long id, string name) : base(id, name) { Type = TaskSearchObjectType.PmTask; }
}

/// <summary>
/// Alias for device tasks used in search UI and strategies. Same shape as <see cref="TaskSearchListModel"/>.
/// </summary>
public sealed class DeviceTaskSearchListModel : TaskSearchListModel
{
    /// <summary>
    /// Same as the PmTask subclass, but fixes Type to DeviceTask.
    /// </summary>
    public DeviceTaskSearchListModel(long id, string name) : base(id, name) { Type = TaskSearchObjectType.DeviceTask; }
}
