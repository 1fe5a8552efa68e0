/*
 * Associates an SRCategory_DTO with a DeviceType_DTO as its own entity with an id, plus an
 * optional enforcement setting.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRCategoryDeviceType_DTO : EntityWithId_DTO
    {
        #region Members

        [JsonPropertyName("category")]
        public SRCategory_DTO Category { get; set; }

        [JsonPropertyName("deviceType")]
        public DeviceType_DTO DeviceType { get; set; }

        /// <summary>
        /// Nullable enum: null means no enforcement value was given, which is distinct from any
        /// defined member.
        /// </summary>
        [JsonPropertyName("enforcement")]
        public SRCategoryDeviceTypeEnforcement? Enforcement { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "9cdb2c031aafbcb647da11b68c443035";
        #endregion
    }
}
