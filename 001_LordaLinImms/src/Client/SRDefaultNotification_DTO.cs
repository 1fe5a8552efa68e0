/*
 * Groups a user's default notification settings into three child collections, events, state
 * reasons and states. Each child type points back here through its Notification property, so
 * filling both directions forms a reference cycle in the object graph.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRDefaultNotification_DTO : EntityWithId_DTO
    {
        #region Members

        [JsonPropertyName("events")]
        public ICollection<SRDefaultNotificationEvent_DTO> Events { get; set; }

        [JsonPropertyName("reasons")]
        public ICollection<SRDefaultNotificationStateReason_DTO> Reasons { get; set; }

        [JsonPropertyName("states")]
        public ICollection<SRDefaultNotificationState_DTO> States { get; set; }

        /// <summary>
        /// The user the notification settings belong to.
        /// </summary>
        [JsonPropertyName("user")]
        public User_DTO User { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "8fc50eef188d12fc7c838c5ca9edf4e3";
        #endregion
    }
}
