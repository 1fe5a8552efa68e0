/*
 * Links an SR to a symptom and to an initial device issue, and carries a UUID string for IHasUUID.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRInitialSymptom_DTO : EntityWithId_DTO, IHasUUID
    {
        #region Members

        [JsonPropertyName("initialDeviceIssue")]
        public InitialDeviceIssue_DTO InitialDeviceIssue { get; set; }

        [JsonPropertyName("sr")]
        public SR_DTO Sr { get; set; }

        [JsonPropertyName("symptom")]
        public Symptom_DTO Symptom { get; set; }

        /// <summary>
        /// Uuid is a plain string with no format check here.
        /// </summary>
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "5f3191ffc840546ebe05b99330e342e3";
        #endregion
    }
}
