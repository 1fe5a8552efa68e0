/*
 * Open work config with optional start and end dates, each held as a nullable long.
 */
using System.Text.Json.Serialization;


namespace LordaLin.Imms.Client
{
    public class WTOpenWorkConfig : AbstractOpenWorkConfig
    {
        [JsonPropertyName("endDate")]
        public long? EndDate { get; set; }

        [JsonPropertyName("startDate")]
        public long? StartDate { get; set; }
    }

}
