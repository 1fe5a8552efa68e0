using System.Text.Json.Serialization;
// IMMS Class Code: 920be069be071881918652438ab8884d

namespace LordaLin.Imms.Client;
/// <summary>
/// Base type for service request rules. SRTaskRule_DTO derives from it, so any property added here
/// is also serialized for task rules.
/// </summary>
public class SRRule_DTO : EntityWithId_DTO, IHasLastModified, INamed
{
    [JsonPropertyName("contract")]
    public Contract_DTO? Contract { get; set; }

    [JsonPropertyName("created")]
    public DateTime? Created { get; set; }

    [JsonPropertyName("createdBy")]
    public User_DTO? CreatedBy { get; set; }

    /// <summary>
    /// A non-nullable bool, so it reads as false when the JSON omits the field.
    /// </summary>
    [JsonPropertyName("deactivationRequested")]
    public bool DeactivationRequested { get; set; }

    /// <summary>
    /// Declared non-nullable but has no initializer, so it stays null if the JSON omits it.
    /// </summary>
    [JsonPropertyName("description")]
    public string Description { get; set; }

    /// <summary>
    /// The last time this service request rule was found to satisfy the conditions for execution.
    /// This does not necessarily mean that a service request was acted on, i.e. if the rule is configured to replace
    /// existing service requests, it may re-evaluate this rule and perform neither a create nor a replace.
    /// </summary>
    [JsonPropertyName("lastExecuted")]
    public DateTime? LastExecuted { get; set; }

    [JsonPropertyName("lastModified")]
    public DateTime? LastModified { get; set; }

    /// <summary>
    /// Same as Description: it stays null when the field is missing, even though the type says
    /// otherwise.
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("priority")]
    public Priority_DTO? Priority { get; set; }

    [JsonPropertyName("srCategory")]
    public SRCategory_DTO? SrCategory { get; set; }

    [JsonPropertyName("srs")]
    public ICollection<SR_DTO>? Srs { get; set; }

    [JsonPropertyName("status")]
    public SRRuleStatus? Status { get; set; }

    [JsonPropertyName("updated")]
    public DateTime? Updated { get; set; }

    [JsonPropertyName("updatedBy")]
    public User_DTO? UpdatedBy { get; set; }

    /// <summary>
    /// Subclasses such as SRTaskRule_DTO override this default with their own code, so the
    /// serialized value names the concrete class and not this base.
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "920be069be071881918652438ab8884d";
}
