/*
 * Lease details: cost, a MeasurePeriod cycle, start and end dates, vendor and free-text notes,
 * mapped to camelCase JSON. Like Journal_DTO it has no entity base and implements IClassCode
 * itself through a virtual ClassCode.
 */
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class Lease_DTO : IClassCode
{
    [JsonPropertyName("leaseCost")]
    public Price_DTO? LeaseCost { get; set; }
    [JsonPropertyName("leaseCycle")]
    public MeasurePeriod? LeaseCycle { get; set; }
    [JsonPropertyName("leaseEnd")]
    public DateTime? LeaseEnd { get; set; }
    [JsonPropertyName("leaseNotes")]
    public string LeaseNotes { get; set; }
    [JsonPropertyName("leaseStart")]
    public DateTime? LeaseStart { get; set; }
    [JsonPropertyName("leaseVendor")]
    public Organization_DTO? LeaseVendor { get; set; }

    [JsonPropertyName("classCode")]
    public virtual string ClassCode { get; set; } = @"a405ef1671e534e0451e7fa448b2c7c3";
}
