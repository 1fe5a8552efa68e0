/*
 * Extends FormTask with an optional link to an SR. Configure applies the inherited generic setup,
 * then ties the task to the SR's FormTasks collection with cascading delete and adds a non-unique
 * index on SrId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// SrId is mapped to a column named SRFormTask_SrId rather than the default name, so raw SQL must
/// use that name.
/// </summary>
public class SRFormTask : FormTask, IEntityTypeConfiguration<SRFormTask>
{
    private SR? _sr;

    /// <summary>
    /// IMMS_SR
    /// </summary>
    [Column("SRFormTask_SrId")]
    public long? SrId { get; set; }
    /// <summary>
    /// IMMS_SR
    /// </summary>
    public SR? Sr
    {
        get { return _sr; }
        set { SetProperty(ref _sr, value); }
    }

    /// <summary>
    /// Configures the entity of type <see cref="SRFormTask"/>.
    /// </summary>
    public void Configure(EntityTypeBuilder<SRFormTask> entity)
    {
        Configure<SRFormTask>(entity);

        // Base:
        /* Relations */
        entity.HasOne(p => p.Sr)
            .WithMany(p => p!.FormTasks)
            .HasForeignKey(p => p.SrId)
            .OnDelete(DeleteBehavior.Cascade);
        /* Indices */
        entity.HasIndex(p => p.SrId);
	}
}
