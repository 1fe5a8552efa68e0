using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMTask_MDTO:PMTask_DTO{
/// <summary>
/// If the any device to which this task relates is most recently completed by a task, then it is recorded here. Otherwise, this field will be null.
/// </summary>
[JsonPropertyName("mostRecentCompletedTask")]
public PMTask_DTO MostRecentCompletedTask{get;set;}}}
