/*
 * Lists ten string-matching operands for element rules, each serialized under its EnumMember
 * value.
 */
using System.Runtime.Serialization;
namespace LordaLin.Imms.Client;

    public enum ElementRuleOperand
    {
        [EnumMember(Value = "EQUALS")] Equals,
        [EnumMember(Value = "CONTAINS")] Contains,
        [EnumMember(Value = "STARTS_WITH")] StartsWith,
        [EnumMember(Value = "ENDS_WITH")] EndsWith,
        [EnumMember(Value = "MATCHES_REGEXP")] MatchesRegexp,
        /// <summary>
        /// The last five are negated forms of the first five, but the wire names do not follow one
        /// pattern: StartsWith pairs with DOES_NOT_START and Equals with IS_NOT_EQUAL.
        /// </summary>
        [EnumMember(Value = "DOES_NOT_CONTAIN")] DoesNotContain,
        [EnumMember(Value = "DOES_NOT_START")] DoesNotStart,
        [EnumMember(Value = "DOES_NOT_END")] DoesNotEnd,
        [EnumMember(Value = "IS_NOT_EQUAL")] IsNotEqual,
        [EnumMember(Value = "DOES_NOT_MATCH_REGEXP")] DoesNotMatchRegexp
    }
