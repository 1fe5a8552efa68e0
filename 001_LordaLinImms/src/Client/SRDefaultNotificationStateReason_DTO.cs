/*
 * Binds one SRStateReason_DTO to one SRDefaultNotification_DTO, as an entity with its own id and a
 * fixed classCode.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRDefaultNotificationStateReason_DTO : EntityWithId_DTO
    {
        #region Members

        [JsonPropertyName("notification")]
        public SRDefaultNotification_DTO Notification { get; set; }

        /// <summary>
        /// The reason is a nested DTO, not just an id.
        /// </summary>
        [JsonPropertyName("reason")]
        public SRStateReason_DTO Reason { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "fa3500da2fd23feee198973cf8544c9f";
        #endregion
    }
}
