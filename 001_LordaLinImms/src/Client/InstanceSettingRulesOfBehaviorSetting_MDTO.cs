using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// InstanceSettingRulesOfBehaviorSetting_MDTO
/// </summary>
public class InstanceSettingRulesOfBehaviorSetting_MDTO
{
    #region Data Properties
    /// <summary>
    /// Enabled property
    /// </summary>
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }
    /// <summary>
    /// ExpirationInMonths property
    /// </summary>
    [JsonPropertyName("expirationInMonths")]
    public int ExpirationInMonths { get; set; }
    #endregion Data Properties
}
