/*
 * Carries an update's file as JSON: its name, file metadata, the update it belongs to and its
 * thumbnails, with a Uuid that satisfies IHasUUID.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of UpdateFile.
    /// </summary>
    public class UpdateFile_DTO : EntityWithId_DTO, IHasUUID
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "98807334349998f374ad72b7a10c47fc";
        [JsonPropertyName("metaData")]
        public FileMetaData_DTO MetaData { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }
        /// <summary>
        /// The owning update as a nested object; null when the payload omits it.
        /// </summary>
        [JsonPropertyName("update")]
        public EntityUpdate_DTO Update { get; set; }
        [JsonPropertyName("thumbnails")]
        public IList<UpdateFileThumbnail_DTO> Thumbnails { get; set; }
    }
}
