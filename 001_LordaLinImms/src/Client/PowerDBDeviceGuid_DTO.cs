using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PowerDBDeviceGuid_DTO:EntityWithId_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="d19fde8177ddd54f35524c23149415e3";
/// <summary>
/// Date that the the asset was attempted to be deleted.
/// </summary>
[JsonPropertyName("assetDeleteAttempt")]
public System.Nullable<System.DateTime> AssetDeleteAttempt{get;set;}
/// <summary>
/// Whether or not the asset was successfully deleted.
/// </summary>
[JsonPropertyName("assetDeletedSuccessfully")]
public bool AssetDeletedSuccessfully{get;set;}
/// <summary>
/// When this task was completed by the API.
/// </summary>
[JsonPropertyName("completed")]
public System.Nullable<System.DateTime> Completed{get;set;}
/// <summary>
/// Date that this was created in the database.
/// </summary>
[JsonPropertyName("created")]
public System.Nullable<System.DateTime> Created{get;set;}
/// <summary>
/// User that got the asset from PowerDB.
/// </summary>
[JsonPropertyName("createdBy")]
public User_DTO CreatedBy{get;set;}
/// <summary>
/// The GUID received from the API pertaining to the ImmsId of the device.
/// </summary>
[JsonPropertyName("deviceGuid")]
public string DeviceGuid{get;set;}
/// <summary>
/// The GUID received from the API pertaining to the GUID of the Form.
/// </summary>
[JsonPropertyName("formGuid")]
public string FormGuid{get;set;}
/// <summary>
/// The GUID received from the API pertaining to the GUID of the device in PowerDB.
/// </summary>
[JsonPropertyName("powerDBAssetGuid")]
public string PowerDBAssetGuid{get;set;}
/// <summary>
/// The GUID received from the API pertaining to the GUID of the Result of the Form.
/// </summary>
[JsonPropertyName("powerDBResultGuid")]
public string PowerDBResultGuid{get;set;}
/// <summary>
/// Date that the then form result was attempted to be deleted.
/// </summary>
[JsonPropertyName("resultDeleteAttempt")]
public System.Nullable<System.DateTime> ResultDeleteAttempt{get;set;}
/// <summary>
/// Whether or not the result was successfully deleted.
/// </summary>
[JsonPropertyName("resultDeletedSuccessfully")]
public bool ResultDeletedSuccessfully{get;set;}}}
