/*
 * Adds a single identifier string, PowerDbGuid, to a work form revision, with no MaxLength
 * attribute.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    public class WorkFormPowerDBRevision : WorkFormRevision, IEntityTypeConfiguration<WorkFormPowerDBRevision>
    {
        public string PowerDbGuid { get => powerDbGuid; set => SetProperty(ref powerDbGuid, value); }
        private string powerDbGuid;

        public void Configure(EntityTypeBuilder<WorkFormPowerDBRevision> entity)
        {
            // Only the base mapping applies here; PowerDbGuid is mapped by convention.
            base.Configure(entity);
        }
    }
}
