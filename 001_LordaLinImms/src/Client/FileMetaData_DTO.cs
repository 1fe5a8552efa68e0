/*
 * Describes a stored file: its content type, original name, byte size, a digest kept as raw bytes,
 * a User_DTO, a last-modified time and two thumbnail flags.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class FileMetaData_DTO : EntityWithId_DTO
{
    [JsonPropertyName("contentType")]
    public string? ContentType { get; set; }

    /// <summary>
    /// System.Text.Json reads and writes a byte array as a Base64 string.
    /// </summary>
    [JsonPropertyName("digest")]
    public byte[]? Digest { get; set; }

    [JsonPropertyName("lastModified")]
    public DateTime? LastModified { get; set; }

    [JsonPropertyName("originalName")]
    public string? OriginalName { get; set; }

    /// <summary>
    /// Non-nullable long, so a payload without "size" reads as 0.
    /// </summary>
    [JsonPropertyName("size")]
    public long Size { get; set; }

    /// <summary>
    /// Both thumbnail flags are plain bools and default to false.
    /// </summary>
    [JsonPropertyName("thumbnailGenerationFailed")]
    public bool ThumbnailGenerationFailed { get; set; }

    [JsonPropertyName("thumbnailSupported")]
    public bool ThumbnailSupported { get; set; }

    [JsonPropertyName("user")]
    public User_DTO? User { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "16046775ff44676a3972d60837e7af86";
}
