/*
 * Entity type for assets that adds a budget category and an asset category, both nested as full
 * DTOs, plus its own default class code.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetType_DTO : EntityType_DTO
    {
        [JsonPropertyName("budgetCategory")]
        public BudgetCategory_DTO BudgetCategory { get; set; }

        [JsonPropertyName("category")]
        public AssetCategory_DTO Category { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "d5eb791e72cca13a989946c6d52111e0";
    }
}
