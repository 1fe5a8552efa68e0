/*
 * Person record for history entries that adds no fields to the person base and differs only in its
 * class code default.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class PersonHistory_DTO : PersonBase_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "4232a6d71a721071d8aeaa4529313e34";
        public PersonHistory_DTO() : base() { }
    }
}
