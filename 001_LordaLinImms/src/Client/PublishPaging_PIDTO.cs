/*
 * Paging window with a nullable limit and offset, either of which can be left unset.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class PublishPaging_PIDTO
{
    [JsonPropertyName("limit")]
    public int? Limit { get; set; }

    [JsonPropertyName("offset")]
    public int? Offset { get; set; }
}
