using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class ProblemCause_DTO:HierarchicalObject_DTO<ProblemCause_DTO>,IDescribed,IHasLastModified,IHasOrder,INamed{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="5b45f559b35f028f148c9211afed0060";
/// <summary>
/// The date that this problem cause was last approved.
/// </summary>
[JsonPropertyName("approved")]
public System.Nullable<System.DateTime> Approved{get;set;}
/// <summary>
/// The user that last approved this problem cause.
/// </summary>
[JsonPropertyName("approvedBy")]
public User_DTO ApprovedBy{get;set;}
/// <summary>
/// The category for this problem cause.
/// </summary>
[JsonPropertyName("category")]
public System.Nullable<ProblemCauseCategory> Category{get;set;}
/// <summary>
/// The date that this problem cause was created.
/// </summary>
[JsonPropertyName("created")]
public System.Nullable<System.DateTime> Created{get;set;}
/// <summary>
/// The user that create this problem cause.
/// </summary>
[JsonPropertyName("createdBy")]
public User_DTO CreatedBy{get;set;}
/// <summary>
/// The device issues that this problem cause is connected to.
/// </summary>
[JsonPropertyName("deviceIssues")]
public System.Collections.Generic.ICollection<DeviceIssue_DTO> DeviceIssues{get;set;}
/// <summary>
/// The date that this problem cause was last modified.
/// </summary>
[JsonPropertyName("lastModified")]
public System.Nullable<System.DateTime> LastModified{get;set;}
/// <summary>
/// An ordering number used to order problem causes.
/// </summary>
[JsonPropertyName("order")]
public System.Nullable<int> Order{get;set;}
/// <summary>
/// The SRs that are connected to this problem cause.
/// </summary>
[JsonPropertyName("srs")]
public System.Collections.Generic.ICollection<SR_DTO> Srs{get;set;}
/// <summary>
/// The date that this problem cause was last updated until PATCH updates.
/// </summary>
[JsonPropertyName("updated")]
public System.Nullable<System.DateTime> Updated{get;set;}
/// <summary>
/// The user that last updated this problem cause until PATCH updates.
/// </summary>
[JsonPropertyName("updatedBy")]
public User_DTO UpdatedBy{get;set;}}}
