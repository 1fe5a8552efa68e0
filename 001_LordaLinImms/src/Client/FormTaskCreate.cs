using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a FormTaskCreate
/// </summary>
public class FormTaskCreate<T> : EntityEditAction<T>
    where T: IModelId
{
    #region Data Properties
    /// <summary>
    /// TaskSetEntityStateTaskTemplateLink property
    /// </summary>
    [JsonPropertyName("taskTemplateLink")]
    public TaskSetEntityStateTaskTemplateLink_DTO? TaskTemplateLink { get; set; }
    #endregion Data Properties
}
