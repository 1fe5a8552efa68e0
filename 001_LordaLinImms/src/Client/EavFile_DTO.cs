/*
 * Describes a file-typed attribute value: a file name, its thumbnails and the stored file's
 * FileMetaData_DTO under "value".
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EavFile_DTO : EavValue_DTO
{
    [JsonPropertyName("fileName")]
    public string? FileName { get; set; }

    /// <summary>
    /// Each thumbnail's ThumbnailFor can point back at this object, so the two types reference each
    /// other.
    /// </summary>
    [JsonPropertyName("thumbnails")]
    public ICollection<EavFileThumbnail_DTO>? Thumbnails { get; set; }

    [JsonPropertyName("value")]
    public FileMetaData_DTO? Value { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "adc90d2e4017f1e67913b93cfa30a598";
}
