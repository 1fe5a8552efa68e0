/*
 * Links an asset issue to a symptom and gives it a severity. Beside the Symptom reference it keeps
 * the symptom's name, UUID and purge date as separate plain fields.
 */
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetIssueSymptom_DTO
    : EntityWithId_DTO,

      IHasUUID
{
	[JsonPropertyName("classCode")]
	public override string ClassCode { get; set; } = "b82857e822df0c79a926dcbc3d97b3c6";

	[JsonPropertyName("assetIssue")]
	public AssetIssue_DTO AssetIssue { get; set; }

	/// <summary>
	/// Severity is nullable, so a symptom link can come without a severity.
	/// </summary>
	[JsonPropertyName("severity")]
	public SymptomSeverity? Severity { get; set; }

	[JsonPropertyName("symptom")]
	public Symptom_DTO Symptom { get; set; }

	/// <summary>
	/// SymptomName, SymptomUUID and SymptomPurgedDate are stored apart from Symptom, so they can
	/// hold values even when the Symptom reference is null.
	/// </summary>
	[JsonPropertyName("symptomName")]
	public string SymptomName { get; set; }

	[JsonPropertyName("symptomPurgedDate")]
	public DateTime? SymptomPurgedDate { get; set; }

	[JsonPropertyName("symptomUUID")]
	public string SymptomUUID { get; set; }

	[JsonPropertyName("uuid")]
	public string Uuid { get; set; }
}
