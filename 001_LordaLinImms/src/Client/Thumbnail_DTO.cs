/*
 * Carries a thumbnail as JSON: its file name, pixel size and the metadata of the stored image
 * file.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of Thumbnail.
    /// </summary>
    public class Thumbnail_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "394c8008c973a4f90c221f095edaa6ee";
        [JsonPropertyName("fileMetaData")]
        public FileMetaData_DTO FileMetaData { get; set; }
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }
        /// <summary>
        /// Plain ints, so a payload without height or width reads as 0.
        /// </summary>
        [JsonPropertyName("height")]
        public int Height { get; set; }
        [JsonPropertyName("width")]
        public int Width { get; set; }
    }
}
