/*
 * Marks a native work form revision with its own class code and adds no members to
 * WorkFormRevision_DTO.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of WorkFormNativeRevision.
    /// </summary>
    public class WorkFormNativeRevision_DTO : WorkFormRevision_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "6a042941ca5a8c304cd0a8614ca7ba95";
    }
}
