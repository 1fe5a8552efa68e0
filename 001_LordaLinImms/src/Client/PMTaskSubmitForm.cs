using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public abstract class PMTaskSubmitForm<WFD>:PMTaskUpdate where WFD:WorkFormData_DTO{
/// <summary>
/// Any response that is sent back in association with this request.
/// Depending on the type of task, this may not necessarily be input by a user,
/// but could be behind-the-scenes data that goes along with the request.
/// </summary>
[JsonPropertyName("formData")]
public virtual WFD FormData{get;set;}}}
