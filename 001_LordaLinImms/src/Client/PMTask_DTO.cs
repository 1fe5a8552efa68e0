using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMTask_DTO:ImmsTask_DTO,IHasLastModified,IHasUUID{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="1ad69da6f7d5eb6c51f1289a36955c0e";
/// <summary>
/// The date and time when this PM Task was certified.
/// </summary>
[JsonPropertyName("certificationDate")]
public System.Nullable<System.DateTime> CertificationDate{get;set;}
/// <summary>
/// The user that certified this PM Task.
/// </summary>
[JsonPropertyName("certifiedBy")]
public User_DTO CertifiedBy{get;set;}
/// <summary>
/// Top-level result of the form if any
/// </summary>
[JsonPropertyName("formResult")]
public System.Nullable<WorkFormResult> FormResult{get;set;}
/// <summary>
/// The user that last saved the form.
/// </summary>
[JsonPropertyName("formSavedBy")]
public User_DTO FormSavedBy{get;set;}
/// <summary>
/// The date and time when the form was last saved.
/// </summary>
[JsonPropertyName("formSavedDate")]
public System.Nullable<System.DateTime> FormSavedDate{get;set;}
/// <summary>
/// The rule that this task was automatically generated from. For auto-generated tasks, this is the rule corresponding to the generation.
/// </summary>
[JsonPropertyName("rule")]
public PMRule_DTO Rule{get;set;}}}
