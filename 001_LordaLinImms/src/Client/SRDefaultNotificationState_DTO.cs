/*
 * Binds one SRState_DTO to one SRDefaultNotification_DTO, as an entity with its own id and a fixed
 * classCode.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRDefaultNotificationState_DTO : EntityWithId_DTO
    {
        #region Members

        [JsonPropertyName("notification")]
        public SRDefaultNotification_DTO Notification { get; set; }

        /// <summary>
        /// The state is a nested DTO, not just an id.
        /// </summary>
        [JsonPropertyName("state")]
        public SRState_DTO State { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "e298c887c9ee47936332a8c0f4154c1b";
        #endregion
    }
}
