/*
 * Job number record holding its identifying parts, a customer, linked contracts and locations, and
 * create and update audit fields, all mapped to camelCase JSON keys. Like the other entity DTOs it
 * overrides ClassCode with its own default string.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class JobNumber_DTO : EntityWithId_DTO, ICanBeDisabled, INamed
{
    [JsonPropertyName("businessUnit")]
    public string BusinessUnit { get; set; }
    [JsonPropertyName("company")]
    public string Company { get; set; }
    /// <summary>
    /// CompositeJobNumber is a separate stored field beside Company, Division, BusinessUnit, Job
    /// and SubJob; nothing here builds it from those parts, so changing one part leaves it as it
    /// was.
    /// </summary>
    [JsonPropertyName("compositeJobNumber")]
    public string CompositeJobNumber { get; set; }
    [JsonPropertyName("contracts")]
    public ICollection<ContractJobNumber_DTO>? Contracts { get; set; }
    [JsonPropertyName("created")]
    public DateTime? Created { get; set; }
    [JsonPropertyName("createdBy")]
    public User_DTO? CreatedBy { get; set; }
    [JsonPropertyName("customer")]
    public Organization_DTO? Customer { get; set; }
    /// <summary>
    /// Disabled and Federal are plain bools, so an omitted key reads as false.
    /// </summary>
    [JsonPropertyName("disabled")]
    public bool Disabled { get; set; }
    [JsonPropertyName("division")]
    public string Division { get; set; }
    [JsonPropertyName("federal")]
    public bool Federal { get; set; }
    [JsonPropertyName("job")]
    public string Job { get; set; }
    [JsonPropertyName("locations")]
    public ICollection<ContractLocation_DTO>? Locations { get; set; }
    [JsonPropertyName("name")]
    public string Name { get; set; }
    [JsonPropertyName("subJob")]
    public string SubJob { get; set; }
    [JsonPropertyName("updated")]
    public DateTime? Updated { get; set; }
    [JsonPropertyName("updatedBy")]
    public User_DTO? UpdatedBy { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"21254928700921f89a890291c2f7c404";
}
