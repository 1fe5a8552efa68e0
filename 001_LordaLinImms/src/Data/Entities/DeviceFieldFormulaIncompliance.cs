/*
 * Adds two free-text payloads, Fields and Tokens, to the base device incompliance row. It is
 * stored through the discriminator mapping that DeviceIncompliance sets up.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities
{
    public class DeviceFieldFormulaIncompliance : DeviceIncompliance, IEntityTypeConfiguration<DeviceFieldFormulaIncompliance>
    {
        private string? fields;
        private string? tokens;

        [MaxLength(10485760)]
        public string? Fields
        {
            get => fields;
            set => _ = SetProperty(ref fields, value, nameof(Fields));
        }

        [MaxLength(10485760)]
        public string? Tokens
        {
            get => tokens;
            set => _ = SetProperty(ref tokens, value, nameof(Tokens));
        }

        /// <summary>
        /// Adds no mapping of its own; the device link, the Type conversion and the discriminator
        /// come from the DeviceIncompliance configuration.
        /// </summary>
        public void Configure(EntityTypeBuilder<DeviceFieldFormulaIncompliance> entity)
        {
        }
    }
}
