/*
 * Binds one event name string to one SRDefaultNotification_DTO, as an entity with its own id.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRDefaultNotificationEvent_DTO : EntityWithId_DTO
    {
        #region Members

        /// <summary>
        /// Plain string, so any event name passes through unchanged during serialization.
        /// </summary>
        [JsonPropertyName("event")]
        public string Event { get; set; }

        [JsonPropertyName("notification")]
        public SRDefaultNotification_DTO Notification { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "6efa1776bf46013dd4e9801a0219095d";
        #endregion
    }
}
