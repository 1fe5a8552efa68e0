/*
 * Carries only the id fields inherited from EntityWithId_DTO plus this job type's class code.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceEavCounterJob.
    /// </summary>
    public class DeviceEavCounterJob_DTO : EntityWithId_DTO
    {
        /// <summary>
        /// Overrides the base default with this job type's literal.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "0e2d9c109d809c05936baa27cb141eff";
    }
}
