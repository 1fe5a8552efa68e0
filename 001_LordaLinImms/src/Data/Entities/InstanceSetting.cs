/*
 * Holds one set of instance-wide options as an entity: feature toggles, nested setting objects,
 * sign-in client identifiers, a preload server address and optional asset-model lifetime hours.
 * Every property is a plain get plus a setter that routes through the inherited SetProperty. No
 * setter validates or derives anything, so callers read back exactly what was stored. Configure
 * adds nothing beyond the base entity mapping.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class InstanceSetting : EntityWithId, IEntityTypeConfiguration<InstanceSetting>
{
    /// <summary>
    /// EF Core's naming convention pairs each _Name field with the property Name as its backing
    /// field. By default EF Core reads and writes such fields directly when loading, so values from
    /// the database arrive without passing through SetProperty.
    /// </summary>
    private bool _AllowGeolocation;
    private bool _AllowJobNumbers;
    private bool _AllowSrDescription;
    private bool _RequireTaskStatusReason;
    /// <summary>
    /// The setting-typed fields hold whole objects. Replacing one goes through SetProperty here,
    /// but changing a member inside that object does not touch this class's setters.
    /// </summary>
    private FeedbackSetting _FeedbackSetting;
    private AssetSetting _AssetSetting;
    private string _AutodeskClientId;
    private DeviceSetting _DeviceSetting;
    private FileTypeSetting _FileTypes;
    private FouoSetting _FouoSetting;
    private RulesOfBehaviorSetting _RulesOfBehaviorSetting;
    /// <summary>
    /// Kept as a single string; this class does no splitting or parsing of it.
    /// </summary>
    private string _LotoSrCategories;
    private string _MicrosoftClientId;
    private string _MicrosoftTenant;
    private string _PreloadServerUrl;
    private bool _ShowPerCategoryCaseScreens;
    /// <summary>
    /// Nullable, so null means no lifetime is set, which is distinct from a stored 0 hours.
    /// </summary>
    private int? _AssetModelLifetimeUsefulHours;
    private int? _AssetModelLifetimeServiceHours;

    private bool _UseNewSrCreate;

    public bool AllowGeolocation
    {
        get { return _AllowGeolocation; }
        set { SetProperty(ref _AllowGeolocation, value); }
    }

    public bool AllowJobNumbers
    {
        get { return _AllowJobNumbers; }
        set { SetProperty(ref _AllowJobNumbers, value); }
    }

    public bool AllowSrDescription
    {
        get { return _AllowSrDescription; }
        set { SetProperty(ref _AllowSrDescription, value); }
    }

    public bool RequireTaskStatusReason
    {
        get { return _RequireTaskStatusReason; }
        set { SetProperty(ref _RequireTaskStatusReason, value); }
    }

    public FeedbackSetting FeedbackSetting
    {
        get { return _FeedbackSetting; }
        set { SetProperty(ref _FeedbackSetting, value); }
    }

    public AssetSetting AssetSetting
    {
        get { return _AssetSetting; }
        set { SetProperty(ref _AssetSetting, value); }
    }

    public string AutodeskClientId
    {
        get { return _AutodeskClientId; }
        set { SetProperty(ref _AutodeskClientId, value); }
    }

    public DeviceSetting DeviceSetting
    {
        get { return _DeviceSetting; }
        set { SetProperty(ref _DeviceSetting, value); }
    }

    public FileTypeSetting FileTypes
    {
        get { return _FileTypes; }
        set { SetProperty(ref _FileTypes, value); }
    }

    public FouoSetting FouoSetting
    {
        get { return _FouoSetting; }
        set { SetProperty(ref _FouoSetting, value); }
    }

    public RulesOfBehaviorSetting RulesOfBehaviorSetting
    {
        get { return _RulesOfBehaviorSetting; }
        set { SetProperty(ref _RulesOfBehaviorSetting, value); }
    }

    public string LotoSrCategories
    {
        get { return _LotoSrCategories; }
        set { SetProperty(ref _LotoSrCategories, value); }
    }

    public string MicrosoftClientId
    {
        get { return _MicrosoftClientId; }
        set { SetProperty(ref _MicrosoftClientId, value); }
    }

    public string MicrosoftTenant
    {
        get { return _MicrosoftTenant; }
        set { SetProperty(ref _MicrosoftTenant, value); }
    }

    public string PreloadServerUrl
    {
        get { return _PreloadServerUrl; }
        set { SetProperty(ref _PreloadServerUrl, value); }
    }

    public bool ShowPerCategoryCaseScreens
    {
        get { return _ShowPerCategoryCaseScreens; }
        set { SetProperty(ref _ShowPerCategoryCaseScreens, value); }
    }

    public int? AssetModelLifetimeUsefulHours
    {
        get { return _AssetModelLifetimeUsefulHours; }
        set { SetProperty(ref _AssetModelLifetimeUsefulHours, value); }
    }

    public int? AssetModelLifetimeServiceHours
    {
        get { return _AssetModelLifetimeServiceHours; }
        set { SetProperty(ref _AssetModelLifetimeServiceHours, value); }
    }

    public bool UseNewSrCreate
    {
        get { return _UseNewSrCreate; }
        set { SetProperty(ref _UseNewSrCreate, value); }
    }

    /// <summary>
    /// Only the inherited configuration runs; nothing here adds keys, indexes, conversions or
    /// relationships for the settings above.
    /// </summary>
    public void Configure(EntityTypeBuilder<InstanceSetting> entity)
    {
        base.Configure(entity);
    }
}
