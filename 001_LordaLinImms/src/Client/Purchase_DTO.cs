/*
 * Describes a purchase with its date, notes, order reference, price and vendor, bound to camelCase
 * JSON keys.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class Purchase_DTO : IClassCode
{
    [JsonPropertyName("purchaseDate")]
    public DateTime? PurchaseDate { get; set; }

    [JsonPropertyName("purchaseNotes")]
    public string PurchaseNotes { get; set; }

    [JsonPropertyName("purchaseOrder")]
    public string PurchaseOrder { get; set; }

    [JsonPropertyName("purchasePrice")]
    public Price_DTO PurchasePrice { get; set; }

    [JsonPropertyName("purchaseVendor")]
    public Organization_DTO PurchaseVendor { get; set; }

    /// <summary>
    /// Declared virtual, not override: the type implements IClassCode directly and has no base
    /// ClassCode, so a derived type can override this default string.
    /// </summary>
    [JsonPropertyName("classCode")]
    public virtual string ClassCode { get; set; } = "7a96424fac0332b00e657ff8372cf03a";
}
