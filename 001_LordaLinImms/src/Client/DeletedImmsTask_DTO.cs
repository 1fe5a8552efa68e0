/*
 * Extends the deleted-task record with the contract and device the task belonged to. Both the
 * device and PM variants derive from this class.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class DeletedImmsTask_DTO : DeletedTask_DTO
{
    [JsonPropertyName("contract")]
    public Contract_DTO Contract { get; set; }

    [JsonPropertyName("device")]
    public Device_DTO Device { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "f322a5a03fc2cec5b049e1525cdc580b";
}
