using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRBulkImport_DTO: SR Bulk Import.
    /// </summary>
    /// <generated />
    public class SRBulkImport_DTO : BulkImport_DTO
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "441852d04c5ee2cb4e15f43a9eaeb3c3";

        /// <summary>
        /// SRBulkImport.contract: Contract.
        /// Contract of the bulk import.
        /// </summary>
        /// <generated />
        [JsonPropertyName("contract")]
        public Contract_DTO Contract { get; set; }

        /// <summary>
        /// SRBulkImport.contracts: Contracts.
        /// List of contracts of the bulk import.
        /// </summary>
        /// <generated />
        [JsonPropertyName("contracts")]
        public ICollection<SRBulkImportContract_DTO> Contracts { get; set; }

        /// <summary>
        /// SRBulkImport.defaultState: Default State.
        /// The state that will be given to all imported SRs that are imported as open.
        /// </summary>
        /// <generated />
        [JsonPropertyName("defaultState")]
        public SRState_DTO DefaultState { get; set; }

        /// <summary>
        /// SRBulkImport.type: Type.
        /// The type of bulk import this is.
        /// </summary>
        /// <generated />
        [JsonPropertyName("type")]
        public SRBulkImportType? Type { get; set; }

        /// <summary>
        /// SRBulkImport_DTO.SRBulkImport_DTO().
        /// </summary>
        /// <generated />
        public SRBulkImport_DTO()
        {
        }
    }
}
