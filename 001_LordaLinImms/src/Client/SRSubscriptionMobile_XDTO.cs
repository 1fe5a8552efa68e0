/*
 * Mobile pairing of one service request with one person. Unlike the subscription options, it
 * implements IClassCode directly, so ClassCode is declared virtual here, not overridden.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: b33627652b744cdf9bff1d83016b438d

namespace LordaLin.Imms.Client;
/// <summary>
/// MobileXDTO
/// </summary>
public class SRSubscriptionMobile_XDTO : IClassCode
{
    [JsonPropertyName("sr")]
    public SR_DTO? Sr { get; set; }

    [JsonPropertyName("person")]
    public Person_DTO? Person { get; set; }

    [JsonPropertyName("classCode")]
    public virtual string ClassCode { get; set; } = "b33627652b744cdf9bff1d83016b438d";
}
