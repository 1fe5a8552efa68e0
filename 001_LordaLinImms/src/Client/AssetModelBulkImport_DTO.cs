/*
 * Extends the bulk import request with one manufacturer flag, which is false unless set, and with
 * this type's default class code.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetModelBulkImport_DTO : BulkImport_DTO
    {
        [JsonPropertyName("createMissingManufacturer")]
        public bool CreateMissingManufacturer { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "75059f8454ff71cbea3c09d7b9fe74c2";
    }
}
