/*
 * Persists a JobState record that also carries a text of contract ids, a nullable template id and
 * a required text of template sections. Each of the two texts may hold up to 10485760 characters.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities
{
    public class ContractTemplateJob : JobState, IEntityTypeConfiguration<ContractTemplateJob>
    {
        string contractIds;
        [MaxLength(10485760)]
        public string ContractIds
        {
            get
            {
                return contractIds;
            }
            set
            {
                SetProperty(ref contractIds, value);
            }
        }

        long? templateId;
        /// <summary>
        /// A plain column: Configure declares no relationship for it, so the database does not
        /// check it against any table.
        /// </summary>
        public long? TemplateId
        {
            get
            {
                return templateId;
            }
            set
            {
                SetProperty(ref templateId, value);
            }
        }

        string templateSections;
        [Required]
        [MaxLength(10485760)]
        public string TemplateSections
        {
            get
            {
                return templateSections;
            }
            set
            {
                SetProperty(ref templateSections, value);
            }
        }

        /// <summary>
        /// Only the base configuration applies here. The text length limits come from the MaxLength
        /// attributes on the properties.
        /// </summary>
        public void Configure(EntityTypeBuilder<ContractTemplateJob> entity)
        {
            base.Configure(entity);
        }
    }
}
