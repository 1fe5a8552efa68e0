/*
 * Extends WT_DTO with AllUpdates and FormTasks collections and inherits ClassCode from WT_DTO
 * unchanged.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WT_MDTO : WT_DTO
    {
        [JsonPropertyName("allUpdates")]
        public ICollection<WTUpdate_DTO> AllUpdates { get; set; }
        [JsonPropertyName("formTasks")]
        public ICollection<WTFormTask_DTO> FormTasks { get; set; }
    }
}
