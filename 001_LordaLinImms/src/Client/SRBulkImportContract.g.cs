using LordaLin.Imms.Client;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRBulkImportContract_DTO: SR Bulk Import Contract. SR Bulk Import Contract.
    /// </summary>
    /// <generated />
    public class SRBulkImportContract_DTO : EntityWithId_DTO
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "462fecdee7ce0c16ef1f93c397ce2fad";

        /// <summary>
        /// SRBulkImportContract.bulkImport: Bulk Import.
        /// The bulk import this association is for.
        /// </summary>
        /// <generated />
        [JsonPropertyName("bulkImport")]
        public SRBulkImport_DTO BulkImport { get; set; }

        /// <summary>
        /// SRBulkImportContract.contract: Contract.
        /// The contract this bulk import is for.
        /// </summary>
        /// <generated />
        [JsonPropertyName("contract")]
        public Contract_DTO Contract { get; set; }

        /// <summary>
        /// SRBulkImportContract_DTO.SRBulkImportContract_DTO().
        /// </summary>
        /// <generated />
        public SRBulkImportContract_DTO()
        {
        }
    }
}
