/*
 * Stock-keeping unit details: number, UPC, type, per-unit amount and units, dimensions, weight and
 * measure category, with a fixed ClassCode default.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class SKU_DTO : EntityWithId_DTO
{
    /// <summary>
    /// PerSKUAmount and PerSKUUnits are separate nullable properties, so one can be set without the
    /// other. SkuMeasureCategory and SkuType also stay null when absent.
    /// </summary>
    [JsonPropertyName("perSKUAmount")]
    public decimal? PerSKUAmount { get; set; }

    [JsonPropertyName("perSKUUnits")]
    public MeasureUnit? PerSKUUnits { get; set; }

    [JsonPropertyName("skuDimensions")]
    public Dimensions_DTO SkuDimensions { get; set; }

    [JsonPropertyName("skuMeasureCategory")]
    public MeasureCategory? SkuMeasureCategory { get; set; }

    [JsonPropertyName("skuNumber")]
    public string SkuNumber { get; set; }

    [JsonPropertyName("skuType")]
    public SKUType? SkuType { get; set; }

    [JsonPropertyName("skuWeight")]
    public Weight_DTO SkuWeight { get; set; }

    [JsonPropertyName("upc")]
    public string Upc { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "c4d893ed5dc86ecde72ea5975c399441";
}
