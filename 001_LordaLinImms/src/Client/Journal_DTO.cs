/*
 * Journal entry holding an action string, the user and a start and end time; it implements
 * IClassCode itself and marks ClassCode virtual so a subclass can replace the default.
 */
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class Journal_DTO : IClassCode
{
    [JsonPropertyName("action")]
    public string Action { get; set; }
    [JsonPropertyName("end")]
    public DateTime? End { get; set; }
    [JsonPropertyName("start")]
    public DateTime? Start { get; set; }
    [JsonPropertyName("user")]
    public User_DTO? User { get; set; }

    [JsonPropertyName("classCode")]
    public virtual string ClassCode { get; set; } = @"04e000a87e09fda9126bf6d2fbfce2c1";
}
