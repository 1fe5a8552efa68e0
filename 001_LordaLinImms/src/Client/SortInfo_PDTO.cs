/*
 * Sort instruction naming a column and whether ordering is descending; Desc is false when absent.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class SortInfo_PDTO
{
    [JsonPropertyName("column")]
    public string Column { get; set; }

    [JsonPropertyName("desc")]
    public bool Desc { get; set; }
}
