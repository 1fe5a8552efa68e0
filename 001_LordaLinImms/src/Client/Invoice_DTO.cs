using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a Invoice
/// </summary>
public class Invoice_DTO : EntityWithId_DTO, IDescribed, IHasLastModified, INumbered
{
    #region Data Properties
    /// <summary>
    /// Created property
    /// </summary>
    [JsonPropertyName("created")]
    public DateTime? Created { get; set; }
    /// <summary>
    /// CreatedBy property
    /// </summary>
    [JsonPropertyName("createdBy")]
    public User_DTO? CreatedBy { get; set; }
    /// <summary>
    /// Description property
    /// </summary>
    [JsonPropertyName("description")]
    public string? Description { get; set; }
    /// <summary>
    /// Discount property
    /// </summary>
    [JsonPropertyName("discount")]
    public Price_DTO? Discount { get; set; }
    /// <summary>
    /// GrandTotal property
    /// </summary>
    [JsonPropertyName("grandTotal")]
    public Price_DTO? GrandTotal { get; set; }
    /// <summary>
    /// IntegrationResult property
    /// </summary>
    [JsonPropertyName("integrationResult")]
    public InvoiceIntegrationResult? IntegrationResult { get; set; }
    /// <summary>
    /// Items property
    /// </summary>
    [JsonPropertyName("items")]
    public ICollection<InvoiceItem_DTO>? Items { get; set; }
    /// <summary>
    /// LastModified property
    /// </summary>
    [JsonPropertyName("lastModified")]
    public DateTime? LastModified { get; set; }
    /// <summary>
    /// LastStateUpdate property
    /// </summary>
    [JsonPropertyName("lastStateUpdate")]
    public InvoiceStateUpdateRecord_DTO? LastStateUpdate { get; set; }
    /// <summary>
    /// LastUpdate property
    /// </summary>
    [JsonPropertyName("lastUpdate")]
    public InvoiceUpdate_DTO? LastUpdate { get; set; }
    /// <summary>
    /// Number property
    /// </summary>
    [JsonPropertyName("number")]
    public string? Number { get; set; }
    /// <summary>
    /// Posted property
    /// </summary>
    [JsonPropertyName("posted")]
    public DateTime? Posted { get; set; }
    /// <summary>
    /// Revision property
    /// </summary>
    [JsonPropertyName("revision")]
    public int Revision { get; set; }
    /// <summary>
    /// Sr property
    /// </summary>
    [JsonPropertyName("sr")]
    public SR_DTO? Sr { get; set; }
    /// <summary>
    /// State property
    /// </summary>
    [JsonPropertyName("state")]
    public InvoiceState_DTO? State { get; set; }
    /// <summary>
    /// Tax property
    /// </summary>
    [JsonPropertyName("tax")]
    public Price_DTO? Tax { get; set; }
    /// <summary>
    /// TaxRate property
    /// </summary>
    [JsonPropertyName("taxRate")]
    public decimal? TaxRate { get; set; }
    /// <summary>
    /// Total property
    /// </summary>
    [JsonPropertyName("total")]
    public Price_DTO? Total { get; set; }
    /// <summary>
    /// TotalBillableHours property
    /// </summary>
    [JsonPropertyName("totalBillableHours")]
    public decimal? TotalBillableHours { get; set; }
    /// <summary>
    /// TotalBillableLabor property
    /// </summary>
    [JsonPropertyName("totalBillableLabor")]
    public Price_DTO? TotalBillableLabor { get; set; }
    /// <summary>
    /// TotalMaterialUsage property
    /// </summary>
    [JsonPropertyName("totalMaterialUsage")]
    public Price_DTO? TotalMaterialUsage { get; set; }
    /// <summary>
    /// TotalMiscellaneousUsage property
    /// </summary>
    [JsonPropertyName("totalMiscellaneousUsage")]
    public Price_DTO? TotalMiscellaneousUsage { get; set; }
    /// <summary>
    /// Updated property
    /// </summary>
    [JsonPropertyName("updated")]
    public DateTime? Updated { get; set; }
    /// <summary>
    /// UpdatedBy property
    /// </summary>
    [JsonPropertyName("updatedBy")]
    public User_DTO? UpdatedBy { get; set; }
    #endregion Data Properties

    /// <inheritdoc />
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "8792158dd1a4b667f02463558ba08d9f";
}
