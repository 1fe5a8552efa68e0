/*
 * A name, operand and value triple, used as the attribute condition of a design connector element
 * rule.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DesignConnectorElementRuleAttribute.
    /// </summary>
    public class DesignConnectorElementRuleAttribute_DTO : IClassCode
    {
        /// <summary>
        /// There is no id base class here; the type implements IClassCode directly and declares
        /// ClassCode virtual so a subtype could override it.
        /// </summary>
        [JsonPropertyName("classCode")]
        public virtual string ClassCode { get; set; } = "284c49430bf3ce4e0ba6cdba645ca21c";
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("operand")]
        public ElementRuleOperand? Operand { get; set; }
        [JsonPropertyName("value")]
        public string Value { get; set; }
    }
}
