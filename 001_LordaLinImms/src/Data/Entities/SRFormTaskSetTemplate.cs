/*
 * Maps SRFormTaskSetTemplate as a FormTaskSetTemplate subtype that adds no members. Its Configure
 * body is empty, so calling it leaves the model unchanged.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities;

public class SRFormTaskSetTemplate : FormTaskSetTemplate, IEntityTypeConfiguration<SRFormTaskSetTemplate>
{
    /// <summary>
    /// Configures the entity of type <see cref="SRFormTaskSetTemplate"/>.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRFormTaskSetTemplate> entity)
    {
    }
}
