using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// InstanceSettingFeedbackSetting_MDTO
/// </summary>
public class InstanceSettingFeedbackSetting_MDTO
{
    #region Data Properties
    /// <summary>
    /// Email property
    /// </summary>
    [JsonPropertyName("email")]
    public string? Email { get; set; }
    /// <summary>
    /// JiraAccessToken property
    /// </summary>
    [JsonPropertyName("jiraAccessToken")]
    public string? JiraAccessToken { get; set; }
    /// <summary>
    /// JiraConsumerKey property
    /// </summary>
    [JsonPropertyName("jiraConsumerKey")]
    public string? JiraConsumerKey { get; set; }
    /// <summary>
    /// JiraConsumerSecret property
    /// </summary>
    [JsonPropertyName("jiraConsumerSecret")]
    public string? JiraConsumerSecret { get; set; }
    /// <summary>
    /// JiraFeedbackEnabled property
    /// </summary>
    [JsonPropertyName("jiraFeedbackEnabled")]
    public bool? JiraFeedbackEnabled { get; set; }
    /// <summary>
    /// JiraProject property
    /// </summary>
    [JsonPropertyName("jiraProject")]
    public string? JiraProject { get; set; }
    /// <summary>
    /// JiraTicketPriority property
    /// </summary>
    [JsonPropertyName("jiraTicketPriority")]
    public string? JiraTicketPriority { get; set; }
    /// <summary>
    /// JiraTicketType property
    /// </summary>
    [JsonPropertyName("jiraTicketType")]
    public string? JiraTicketType { get; set; }
    /// <summary>
    /// JiraTokenSecret property
    /// </summary>
    [JsonPropertyName("jiraTokenSecret")]
    public string? JiraTokenSecret { get; set; }
    /// <summary>
    /// JiraUrl property
    /// </summary>
    [JsonPropertyName("jiraUrl")]
    public string? JiraUrl { get; set; }
    #endregion Data Properties
}
