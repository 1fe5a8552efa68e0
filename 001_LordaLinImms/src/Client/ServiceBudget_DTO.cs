/*
 * Named, numbered service budget for a contract, with an allotted amount, start and end dates,
 * created and updated audit fields, and category and location links.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class ServiceBudget_DTO : EntityWithId_DTO, INamed
{
    [JsonPropertyName("allotted")]
    public Price_DTO Allotted { get; set; }

    /// <summary>
    /// Each category and location link carries its own ServiceBudget reference. If that reference
    /// points back to this same object, the graph forms a cycle, and System.Text.Json throws on
    /// cycles under its default options.
    /// </summary>
    [JsonPropertyName("categories")]
    public ICollection<ServiceBudgetCategory_DTO> Categories { get; set; }

    [JsonPropertyName("contract")]
    public Contract_DTO Contract { get; set; }

    [JsonPropertyName("created")]
    public DateTime? Created { get; set; }

    [JsonPropertyName("createdBy")]
    public User_DTO CreatedBy { get; set; }

    [JsonPropertyName("end")]
    public DateTime? End { get; set; }

    [JsonPropertyName("locations")]
    public ICollection<ServiceBudgetLocation_DTO> Locations { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("number")]
    public string Number { get; set; }

    [JsonPropertyName("start")]
    public DateTime? Start { get; set; }

    [JsonPropertyName("updated")]
    public DateTime? Updated { get; set; }

    [JsonPropertyName("updatedBy")]
    public User_DTO UpdatedBy { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } =  "2057eb89a7de74ec6179c606ce0f2aa4";
}
