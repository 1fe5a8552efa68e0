/*
 * Describes a named printout template attached to a contract. It points at the stored file's
 * metadata and holds an optional ImmsEntity value that stays null when absent, and it carries its
 * own class code default.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class ContractPrintoutTemplate_DTO : EntityWithId_DTO
{
    [JsonPropertyName("contract")]
    public Contract_DTO Contract { get; set; }

    [JsonPropertyName("entity")]
    public ImmsEntity? Entity { get; set; }

    [JsonPropertyName("fileMetaData")]
    public FileMetaData_DTO FileMetaData { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "f99a5b67f503cb9ecb8e0de70399ec37";
}
