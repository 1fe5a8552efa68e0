/*
 * Bases for custom drawing coloring; each EnumMember value gives the spaced text, such as "Device
 * Type", that EnumMember-aware serializers read and write.
 */
using System.Runtime.Serialization;

namespace LordaLin.Imms.Models
{
    public enum DrawingCustomColoringType
    {
        [EnumMember(Value = "Device Type")]
        DeviceType,
        [EnumMember(Value = "Custom Field")]
        CustomField,
        [EnumMember(Value = "Location")]
        Location,
        [EnumMember(Value = "Category")]
        Category,
    }
}
