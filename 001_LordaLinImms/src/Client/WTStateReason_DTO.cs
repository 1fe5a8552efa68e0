/*
 * State reason DTO that adds a collection of subscriptions and a fixed class code default.
 */
using System.Text.Json.Serialization;
using System.Collections.Generic;


namespace LordaLin.Imms.Client
{

    public class WTStateReason_DTO : StateReason_DTO
    {
        /// <summary>
        /// Stays null unless it is set or present in the JSON.
        /// </summary>
        [JsonPropertyName("subscriptions")]
        public ICollection<SRSubscriptionWTStateReason_DTO> Subscriptions { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "ef17b48133c39c6fe43788200d12fc5f";
    }

}
