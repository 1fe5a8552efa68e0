/*
 * Describes one asset issue as a flat record. It links the asset, its model, manufacturer, owner
 * and type, the device and device issue, the location, and the cause and resolution. It also links
 * the Sr and Wt records, the Sr contract and the job log that produced it. Most of these links
 * come as a triple: a nested DTO, a UUID string and a nullable purge date. It also carries issue
 * and downtime times, minute counters and a symptom list.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetIssue_DTO
    : EntityWithId_DTO,

      IDescribed,
      IHasUUID,
      INamed
{
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "f54255752a719be7d3ecfac8e4f7ffe4";

	/// <summary>
	/// This starts the reference-plus-UUID-plus-purge-date pattern. AssetUUID and AssetPurgedDate
	/// are separate properties, so either can be filled while Asset is null.
	/// </summary>
	[JsonPropertyName("asset")]
	public Asset_DTO Asset { get; set; }

	[JsonPropertyName("assetModel")]
	public AssetModel_DTO AssetModel { get; set; }

	/// <summary>
	/// The manufacturer and owner both use Organization_DTO and are told apart only by property
	/// name.
	/// </summary>
	[JsonPropertyName("assetModelManufacturer")]
	public Organization_DTO AssetModelManufacturer { get; set; }

	[JsonPropertyName("assetModelManufacturerPurgedDate")]
	public DateTime? AssetModelManufacturerPurgedDate { get; set; }

	[JsonPropertyName("assetModelManufacturerUUID")]
	public string AssetModelManufacturerUUID { get; set; }

	[JsonPropertyName("assetModelPurgedDate")]
	public DateTime? AssetModelPurgedDate { get; set; }

	[JsonPropertyName("assetModelUUID")]
	public string AssetModelUUID { get; set; }

	[JsonPropertyName("assetOwner")]
	public Organization_DTO AssetOwner { get; set; }

	[JsonPropertyName("assetOwnerPurgedDate")]
	public DateTime? AssetOwnerPurgedDate { get; set; }

	[JsonPropertyName("assetOwnerUUID")]
	public string AssetOwnerUUID { get; set; }

	[JsonPropertyName("assetPurgedDate")]
	public DateTime? AssetPurgedDate { get; set; }

	[JsonPropertyName("assetType")]
	public AssetType_DTO AssetType { get; set; }

	[JsonPropertyName("assetTypePurgedDate")]
	public DateTime? AssetTypePurgedDate { get; set; }

	[JsonPropertyName("assetTypeUUID")]
	public string AssetTypeUUID { get; set; }

	[JsonPropertyName("assetUUID")]
	public string AssetUUID { get; set; }

	[JsonPropertyName("created")]
	public DateTime? Created { get; set; }

	[JsonPropertyName("createdBy")]
	public User_DTO CreatedBy { get; set; }

	[JsonPropertyName("deployed")]
	public DateTime? Deployed { get; set; }

	[JsonPropertyName("description")]
	public string Description { get; set; }

	[JsonPropertyName("device")]
	public Device_DTO Device { get; set; }

	[JsonPropertyName("deviceIssue")]
	public DeviceIssue_DTO DeviceIssue { get; set; }

	[JsonPropertyName("deviceIssuePurgedDate")]
	public DateTime? DeviceIssuePurgedDate { get; set; }

	[JsonPropertyName("deviceIssueUUID")]
	public string DeviceIssueUUID { get; set; }

	[JsonPropertyName("devicePurgedDate")]
	public DateTime? DevicePurgedDate { get; set; }

	[JsonPropertyName("deviceType")]
	public DeviceType_DTO DeviceType { get; set; }

	[JsonPropertyName("deviceTypePurgedDate")]
	public DateTime? DeviceTypePurgedDate { get; set; }

	[JsonPropertyName("deviceTypeUUID")]
	public string DeviceTypeUUID { get; set; }

	[JsonPropertyName("deviceUUID")]
	public string DeviceUUID { get; set; }

	/// <summary>
	/// DowntimeStart and DowntimeEnd are nullable times. DowntimeMinutes is a non-nullable long, so
	/// it reads as 0 when the key is missing, and nothing here ties it to the two times.
	/// </summary>
	[JsonPropertyName("downtimeEnd")]
	public DateTime? DowntimeEnd { get; set; }

	[JsonPropertyName("downtimeMinutes")]
	public long DowntimeMinutes { get; set; }

	[JsonPropertyName("downtimeStart")]
	public DateTime? DowntimeStart { get; set; }

	/// <summary>
	/// IssueTimeOccurred and IssueTimeRestored are nullable and are not compared with each other
	/// here.
	/// </summary>
	[JsonPropertyName("issueTimeOccurred")]
	public DateTime? IssueTimeOccurred { get; set; }

	[JsonPropertyName("issueTimeRestored")]
	public DateTime? IssueTimeRestored { get; set; }

	[JsonPropertyName("location")]
	public Location_DTO Location { get; set; }

	[JsonPropertyName("locationPurgedDate")]
	public DateTime? LocationPurgedDate { get; set; }

	[JsonPropertyName("locationUUID")]
	public string LocationUUID { get; set; }

	/// <summary>
	/// Log refers to the AssetIssueJobLog_DTO this issue is tied to, and follows the same triple
	/// pattern with LogUUID and LogPurgedDate.
	/// </summary>
	[JsonPropertyName("log")]
	public AssetIssueJobLog_DTO Log { get; set; }

	[JsonPropertyName("logPurgedDate")]
	public DateTime? LogPurgedDate { get; set; }

	[JsonPropertyName("logUUID")]
	public string LogUUID { get; set; }

	[JsonPropertyName("name")]
	public string Name { get; set; }

	[JsonPropertyName("problemCause")]
	public ProblemCause_DTO ProblemCause { get; set; }

	[JsonPropertyName("problemCausePurgedDate")]
	public DateTime? ProblemCausePurgedDate { get; set; }

	[JsonPropertyName("problemCauseUUID")]
	public string ProblemCauseUUID { get; set; }

	[JsonPropertyName("removed")]
	public DateTime? Removed { get; set; }

	[JsonPropertyName("resolution")]
	public Resolution_DTO Resolution { get; set; }

	[JsonPropertyName("resolutionPurgedDate")]
	public DateTime? ResolutionPurgedDate { get; set; }

	/// <summary>
	/// ResolutionType is a nullable enum that sits beside the Resolution reference, independent of
	/// it.
	/// </summary>
	[JsonPropertyName("resolutionType")]
	public AssetIssueResolutionType? ResolutionType { get; set; }

	[JsonPropertyName("resolutionUUID")]
	public string ResolutionUUID { get; set; }

	[JsonPropertyName("serialNum")]
	public string SerialNum { get; set; }

	/// <summary>
	/// ServiceTimeMinutes, like DowntimeMinutes, is a non-nullable minute count that defaults to 0.
	/// </summary>
	[JsonPropertyName("serviceTimeMinutes")]
	public long ServiceTimeMinutes { get; set; }

	/// <summary>
	/// Sr carries two extra times, SrReportedOn and SrClosed, besides its UUID and purge date. Its
	/// contract has its own triple under SrContract.
	/// </summary>
	[JsonPropertyName("sr")]
	public SR_DTO Sr { get; set; }

	[JsonPropertyName("srClosed")]
	public DateTime? SrClosed { get; set; }

	[JsonPropertyName("srContract")]
	public Contract_DTO SrContract { get; set; }

	[JsonPropertyName("srContractPurgedDate")]
	public DateTime? SrContractPurgedDate { get; set; }

	[JsonPropertyName("srContractUUID")]
	public string SrContractUUID { get; set; }

	[JsonPropertyName("srPurgedDate")]
	public DateTime? SrPurgedDate { get; set; }

	[JsonPropertyName("srReportedOn")]
	public DateTime? SrReportedOn { get; set; }

	[JsonPropertyName("srUUID")]
	public string SrUUID { get; set; }

	/// <summary>
	/// Each AssetIssueSymptom_DTO here has an AssetIssue property of this type, so the two can
	/// refer back to each other.
	/// </summary>
	[JsonPropertyName("symptoms")]
	public ICollection<AssetIssueSymptom_DTO> Symptoms { get; set; }

	[JsonPropertyName("tag")]
	public string Tag { get; set; }

	[JsonPropertyName("uuid")]
	public string Uuid { get; set; }

	/// <summary>
	/// Wt follows the same pattern as Sr, with WtUUID, WtPurgedDate and a WtClosed time.
	/// </summary>
	[JsonPropertyName("wt")]
	public WT_DTO Wt { get; set; }

	[JsonPropertyName("wtClosed")]
	public DateTime? WtClosed { get; set; }

	[JsonPropertyName("wtPurgedDate")]
	public DateTime? WtPurgedDate { get; set; }

	[JsonPropertyName("wtUUID")]
	public string WtUUID { get; set; }
}
