/*
 * How preload options are chosen. JsonStringEnumConverter makes System.Text.Json write the member
 * name, and each EnumMember value carries the same name.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Models
{
    [JsonConverter(typeof(JsonStringEnumConverter<PreloadOptionType>))]
    public enum PreloadOptionType
    {
        [EnumMember(Value = "ByAssignment")]
        ByAssignment,
        [EnumMember(Value = "ByContract")]
        ByContract,
    }
}
