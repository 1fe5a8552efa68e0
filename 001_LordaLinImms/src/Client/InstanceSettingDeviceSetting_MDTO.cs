using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// InstanceSettingDeviceSetting_MDTO
/// </summary>
public class InstanceSettingDeviceSetting_MDTO
{
    #region Data Properties
    /// <summary>
    /// EnforceEavValidationOnContractAdd property
    /// </summary>
    [JsonPropertyName("enforceEavValidationOnContractAdd")]
    public bool? EnforceEavValidationOnContractAdd { get; set; }
    /// <summary>
    /// EnforceEavValidationOnCreate property
    /// </summary>
    [JsonPropertyName("enforceEavValidationOnCreate")]
    public bool? EnforceEavValidationOnCreate { get; set; }
    /// <summary>
    /// EnforceEavValidationOnEdit property
    /// </summary>
    [JsonPropertyName("enforceEavValidationOnEdit")]
    public bool? EnforceEavValidationOnEdit { get; set; }
    /// <summary>
    /// EnforceEavValidationOnStateChange property
    /// </summary>
    [JsonPropertyName("enforceEavValidationOnStateChange")]
    public bool? EnforceEavValidationOnStateChange { get; set; }
    #endregion Data Properties
}
