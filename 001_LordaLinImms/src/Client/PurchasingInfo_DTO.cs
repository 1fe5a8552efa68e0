/*
 * Holds purchasing request and order details with their statuses, links and sync error text, bound
 * to camelCase JSON keys. It implements IClassCode directly and carries no logic.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class PurchasingInfo_DTO : IClassCode
{
    [JsonPropertyName("comment")]
    public string Comment { get; set; }

    [JsonPropertyName("drawing")]
    public string Drawing { get; set; }

    [JsonPropertyName("dropZone")]
    public string DropZone { get; set; }

    /// <summary>
    /// LineNumber and RequestStatus are nullable, so a missing JSON value stays null instead of
    /// turning into 0 or the first PurchasingInfoStatus member. The string fields are null when
    /// absent.
    /// </summary>
    [JsonPropertyName("lineNumber")]
    public int? LineNumber { get; set; }

    [JsonPropertyName("orderNumber")]
    public string OrderNumber { get; set; }

    [JsonPropertyName("orderStatus")]
    public string OrderStatus { get; set; }

    [JsonPropertyName("orderUrl")]
    public string OrderUrl { get; set; }

    [JsonPropertyName("requestNumber")]
    public string RequestNumber { get; set; }

    [JsonPropertyName("requestStatus")]
    public PurchasingInfoStatus? RequestStatus { get; set; }

    [JsonPropertyName("requestUrl")]
    public string RequestUrl { get; set; }

    [JsonPropertyName("syncError")]
    public string SyncError { get; set; }

    [JsonPropertyName("classCode")]
    public virtual string ClassCode { get; set; } = "6a5c8f5e3676935dfd9ecb2ca296bf58";
}
