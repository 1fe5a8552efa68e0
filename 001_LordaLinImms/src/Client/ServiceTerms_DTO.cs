/*
 * Service pricing terms: estimated cost, initial trip cost, labor rates, payment terms and an
 * optional price multiplier.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class ServiceTerms_DTO : EntityWithId_DTO
{
    [JsonPropertyName("estimatedCost")]
    public Price_DTO EstimatedCost { get; set; }

    [JsonPropertyName("initialTripCost")]
    public Price_DTO InitialTripCost { get; set; }

    [JsonPropertyName("laborRates")]
    public ICollection<LaborRate_DTO> LaborRates { get; set; }

    [JsonPropertyName("paymentTerms")]
    public PaymentTerms_DTO PaymentTerms { get; set; }

    /// <summary>
    /// Declared decimal?, so a missing value is null rather than 0; nothing here applies the
    /// multiplier to the costs.
    /// </summary>
    [JsonPropertyName("priceMultiplier")]
    public decimal? PriceMultiplier { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "05f290f22237329d56e4c7a24600638e";
}
