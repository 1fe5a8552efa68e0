using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PowerDBAssetForm_MDTO{[JsonPropertyName("assetGuid")]public string AssetGuid{get;set;}
/// <summary>
/// This is the dueDate parsed in UTC.
/// The original string is still available as a JSON element in the additional data.
/// </summary>
[JsonPropertyName("dueDate")]
public System.Nullable<System.DateTime> DueDate{get;set;}
/// <summary>
/// Identifier of the form linked to the asset, kept as the string sent by the server.
/// </summary>
[JsonPropertyName("formGuid")]
public string FormGuid{get;set;}
/// <summary>
/// Display name of that form, as returned with the asset.
/// </summary>
[JsonPropertyName("formName")]
public string FormName{get;set;}}}
