/*
 * Marks native work form revisions as their own subtype of WorkFormRevision, with no added fields.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// A revision of a native work form
    /// </summary>
    public class WorkFormNativeRevision : WorkFormRevision, IEntityTypeConfiguration<WorkFormNativeRevision>
    {
        public void Configure(EntityTypeBuilder<WorkFormNativeRevision> entity)
        {
            // Passes the builder to the base configuration so the shared revision mapping still
            // applies.
            base.Configure(entity);
        }
    }
}
