using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PowerDBTask_MDTO{
/// <summary>
/// ID of the device in PowerDB
/// </summary>
[JsonPropertyName("assetID")]
public string AssetID{get;set;}
/// <summary>
/// Email of the user who completed the test, as a plain string from the external result.
/// </summary>
[JsonPropertyName("completedByEmail")]
public string CompletedByEmail{get;set;}
/// <summary>
/// Full name of the completing user, passed through unparsed.
/// </summary>
[JsonPropertyName("completedByFullName")]
public string CompletedByFullName{get;set;}
/// <summary>
/// User name of the completing user, passed through unparsed.
/// </summary>
[JsonPropertyName("completedByUserName")]
public string CompletedByUserName{get;set;}
/// <summary>
/// Status kept as a raw string rather than an enum, so unknown values still deserialize.
/// </summary>
[JsonPropertyName("completionStatus")]
public string CompletionStatus{get;set;}
/// <summary>
/// Plain int, so a missing JSON value reads as zero rather than null.
/// </summary>
[JsonPropertyName("externalDocumentsCount")]
public int ExternalDocumentsCount{get;set;}
/// <summary>
/// Identifier of the form the result belongs to.
/// </summary>
[JsonPropertyName("formGuid")]
public string FormGuid{get;set;}
/// <summary>
/// Parsed in UTC.
/// The original string is still available as a JSON element in the additional data.
/// </summary>
[JsonPropertyName("lastTestDate")]
public System.Nullable<System.DateTime> LastTestDate{get;set;}
/// <summary>
/// Identifier of this result in the external test database.
/// </summary>
[JsonPropertyName("powerDBResultGuid")]
public string PowerDBResultGuid{get;set;}}}
