/*
 * Carries a bulk import with no fields beyond those EntityWithId_DTO declares, plus its own class
 * code.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of BulkImport.
    /// </summary>
    public class BulkImport_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "20564049e61f90cd23c32e76891f48c2";
    }
}
