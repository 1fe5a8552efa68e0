/*
 * Carries a JSON payload of id, name, uuid, description and a full name.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// Adds only FullName; the other four fields come from the base classes.
/// </summary>
public class Hierarchical_PDTO : GenericDescribed_PDTO
{
    #region Data Properties

    /// <summary>
    /// FullName property.
    /// </summary>
    [JsonPropertyName("fullName")]
    public string? FullName { get; set; }

    #endregion Data Properties
}
