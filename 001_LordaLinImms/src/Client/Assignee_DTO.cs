/*
 * Wraps a user reference as an assignee entity with an id, plus this type's default class code.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class Assignee_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("user")]
        public User_DTO User { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "2ae10931e660e79d1ffb8984875ccade";
    }
}
