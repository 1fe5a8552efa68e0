using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class Priority_DTO:EntityWithId_DTO,ICanBeDisabled,IColored,IDescribed,IHasLastModified,INamed{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="bbf9a336a7f09356e3f46285bb1ad1bb";
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("acknowledgeRealThreshold")]
public System.Nullable<int> AcknowledgeRealThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("acknowledgeRealWarning")]
public System.Nullable<int> AcknowledgeRealWarning{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("acknowledgeWorkThreshold")]
public System.Nullable<int> AcknowledgeWorkThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("acknowledgeWorkWarning")]
public System.Nullable<int> AcknowledgeWorkWarning{get;set;}
/// <summary>
/// The color to use when representing this Priority.
/// </summary>
[JsonPropertyName("color")]
public System.Nullable<int> Color{get;set;}
/// <summary>
/// The contract this Priority belongs to; priorityNum is unique only within it, so two contracts
/// may reuse the same number.
/// </summary>
[JsonPropertyName("contract")]
public Contract_DTO Contract{get;set;}
/// <summary>
/// An optional free-form description of this Priority.
/// </summary>
[JsonPropertyName("description")]
public string Description{get;set;}
/// <summary>
/// Whether or not this Priority is disabled.
/// </summary>
[JsonPropertyName("disabled")]
public bool Disabled{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("initialResponseRealThreshold")]
public System.Nullable<int> InitialResponseRealThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("initialResponseRealWarning")]
public System.Nullable<int> InitialResponseRealWarning{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("initialResponseWorkThreshold")]
public System.Nullable<int> InitialResponseWorkThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("initialResponseWorkWarning")]
public System.Nullable<int> InitialResponseWorkWarning{get;set;}
/// <summary>
/// The date and time this Priority was last modified.
/// </summary>
[JsonPropertyName("lastModified")]
public System.Nullable<System.DateTime> LastModified{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric5RealThreshold")]
public System.Nullable<int> Metric5RealThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric5RealWarning")]
public System.Nullable<int> Metric5RealWarning{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric5WorkThreshold")]
public System.Nullable<int> Metric5WorkThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric5WorkWarning")]
public System.Nullable<int> Metric5WorkWarning{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric6RealThreshold")]
public System.Nullable<int> Metric6RealThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric6RealWarning")]
public System.Nullable<int> Metric6RealWarning{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric6WorkThreshold")]
public System.Nullable<int> Metric6WorkThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric6WorkWarning")]
public System.Nullable<int> Metric6WorkWarning{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric7RealThreshold")]
public System.Nullable<int> Metric7RealThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric7RealWarning")]
public System.Nullable<int> Metric7RealWarning{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric7WorkThreshold")]
public System.Nullable<int> Metric7WorkThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric7WorkWarning")]
public System.Nullable<int> Metric7WorkWarning{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric8RealThreshold")]
public System.Nullable<int> Metric8RealThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric8RealWarning")]
public System.Nullable<int> Metric8RealWarning{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric8WorkThreshold")]
public System.Nullable<int> Metric8WorkThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("metric8WorkWarning")]
public System.Nullable<int> Metric8WorkWarning{get;set;}
/// <summary>
/// Scaling factor for this Priority; nullable, so an absent value stays null rather than becoming
/// zero. Every time limit on this type is an int count of seconds, so 3600 means one hour and the
/// largest value is about 68 years.
/// </summary>
[JsonPropertyName("multiplier")]
public System.Nullable<int> Multiplier{get;set;}
/// <summary>
/// The name of this Priority.
/// </summary>
[JsonPropertyName("name")]
public string Name{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("onSiteRealThreshold")]
public System.Nullable<int> OnSiteRealThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("onSiteRealWarning")]
public System.Nullable<int> OnSiteRealWarning{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("onSiteWorkThreshold")]
public System.Nullable<int> OnSiteWorkThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("onSiteWorkWarning")]
public System.Nullable<int> OnSiteWorkWarning{get;set;}
/// <summary>
/// The enum value corresponding to this Priority.
/// </summary>
[JsonPropertyName("priorityEnum")]
public System.Nullable<PriorityEnum> PriorityEnum{get;set;}
/// <summary>
/// The numeric value of this priority.
/// Lower values here correspond to a higher precedence than higher values.
/// That is, these priorities sort in ascending order of this field.
/// This field is unique within a contract.
/// </summary>
[JsonPropertyName("priorityNum")]
public System.Nullable<int> PriorityNum{get;set;}
/// <summary>
/// The service-terms entity related to this priority entity. If this property does not exist, then a priority entity cannot be enabled.
/// Otherwise, it will be enabled/disabled in reponse to updates to its service terms entity.
/// </summary>
[JsonPropertyName("priorityServiceTerms")]
public PriorityServiceTerms_DTO PriorityServiceTerms{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("resolutionRealThreshold")]
public System.Nullable<int> ResolutionRealThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("resolutionRealWarning")]
public System.Nullable<int> ResolutionRealWarning{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("resolutionWorkThreshold")]
public System.Nullable<int> ResolutionWorkThreshold{get;set;}
/// <summary>
/// In seconds.
/// </summary>
[JsonPropertyName("resolutionWorkWarning")]
public System.Nullable<int> ResolutionWorkWarning{get;set;}}}
