/*
 * Defines two enums whose EnumMember values give the strings used when they are serialized:
 * single-letter codes for a discipline, and TYPE_ codes for a type, each enum starting with a none
 * member.
 */
using System.Runtime.Serialization;
namespace LordaLin.Imms.Client;

    public enum DrawingNCSEnumsDiscipline
    {
        /// <summary>
        /// None is 0 and serializes as _none, the only discipline value that is not a single
        /// letter.
        /// </summary>
        [EnumMember(Value = "_none")] None,
        [EnumMember(Value = "G")] G,
        [EnumMember(Value = "H")] H,
        [EnumMember(Value = "V")] V,
        [EnumMember(Value = "B")] B,
        [EnumMember(Value = "C")] C,
        [EnumMember(Value = "L")] L,
        [EnumMember(Value = "S")] S,
        [EnumMember(Value = "A")] A,
        [EnumMember(Value = "I")] I,
        [EnumMember(Value = "Q")] Q,
        [EnumMember(Value = "F")] F,
        [EnumMember(Value = "P")] P,
        [EnumMember(Value = "D")] D,
        [EnumMember(Value = "M")] M,
        [EnumMember(Value = "E")] E,
        [EnumMember(Value = "W")] W,
        [EnumMember(Value = "T")] T,
        [EnumMember(Value = "R")] R,
        [EnumMember(Value = "X")] X,
        [EnumMember(Value = "Z")] Z,
        [EnumMember(Value = "O")] O
    }

    public enum DrawingNCSEnumsType
    {
        /// <summary>
        /// TypeNone takes the value 0, so Type0 is numerically 1 and Type9 is 10; casting the digit
        /// 3 straight to this enum yields Type2, not Type3.
        /// </summary>
        [EnumMember(Value = "TYPE_none")] TypeNone,
        [EnumMember(Value = "TYPE_0")] Type0,
        [EnumMember(Value = "TYPE_1")] Type1,
        [EnumMember(Value = "TYPE_2")] Type2,
        [EnumMember(Value = "TYPE_3")] Type3,
        [EnumMember(Value = "TYPE_4")] Type4,
        [EnumMember(Value = "TYPE_5")] Type5,
        [EnumMember(Value = "TYPE_6")] Type6,
        [EnumMember(Value = "TYPE_7")] Type7,
        [EnumMember(Value = "TYPE_8")] Type8,
        [EnumMember(Value = "TYPE_9")] Type9
    }
