/*
 * Defines a named kind of task template, with the templates of that kind reachable through
 * Templates, and makes Name unique in the database.
 */
namespace LordaLin.Imms.Data.Entities;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class TaskTemplateType : EntityType, IEntityTypeConfiguration<TaskTemplateType>
{
    /// <summary>
    /// Pairs with TaskTemplate.Type so that EF Core treats both as one relationship.
    /// </summary>
    [InverseProperty(nameof(TaskTemplate.Type))]
    public ICollection<TaskTemplate>? Templates { get => this.templates; set => this.SetProperty(ref this.templates, value); }
    private ICollection<TaskTemplate>? templates;

    public void Configure(EntityTypeBuilder<TaskTemplateType> entity)
    {
        this.Configure<TaskTemplateType>(entity);

        entity
            .HasIndex(p => p.Name)
            .IsUnique();
    }
}
