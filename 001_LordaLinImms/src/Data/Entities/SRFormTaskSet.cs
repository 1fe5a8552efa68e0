/*
 * Maps SRFormTaskSet as a FormTaskSet subtype with no members added, and its Configure body is
 * empty, so calling it changes no model settings.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities;

public class SRFormTaskSet : FormTaskSet, IEntityTypeConfiguration<SRFormTaskSet>
{
    /// <summary>
    /// Configures the entity of type <see cref="SRFormTaskSet"/>.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRFormTaskSet> entity)
    {
    }
}
