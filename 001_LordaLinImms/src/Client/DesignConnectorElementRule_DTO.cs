/*
 * One rule inside a design connector profile: it names a design element, gives a device type, an
 * attribute condition, a comment and a source enum, and can be disabled.
 * DesignConnectorProfile_DTO lists these rules in ElementRules while each rule points back to its
 * profile, so the object graph is cyclic.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DesignConnectorElementRule.
    /// </summary>
    public class DesignConnectorElementRule_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "e6a36c661db0bb3defc49457a67e2c0f";
        [JsonPropertyName("attribute")]
        public DesignConnectorElementRuleAttribute_DTO Attribute { get; set; }
        [JsonPropertyName("comment")]
        public string Comment { get; set; }
        [JsonPropertyName("designElementName")]
        public string DesignElementName { get; set; }
        /// <summary>
        /// A plain bool, so a rule whose JSON omits the key reads as false.
        /// </summary>
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }
        [JsonPropertyName("profile")]
        public DesignConnectorProfile_DTO Profile { get; set; }
        [JsonPropertyName("type")]
        public DeviceType_DTO Type { get; set; }
        [JsonPropertyName("source")]
        public AuthoritativeSource? Source { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
    }
}
