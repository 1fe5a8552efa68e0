/*
 * Names a category for blocks of unavailable schedule time, with a description and a Disabled
 * flag; the EF configuration adds nothing beyond the inherited setup.
 */
namespace LordaLin.Imms.Data.Entities;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class UnavailableBlockCategory : EntityWithId, IEntityTypeConfiguration<UnavailableBlockCategory>
{
    [MaxLength(8000)]
    public string? Description { get => this.description; set => this.SetProperty(ref this.description, value); }
    private string? description;
    public bool Disabled { get => this.disabled; set => this.SetProperty(ref this.disabled, value); }
    private bool disabled;
    /// <summary>
    /// Has no length cap or index, unlike Description, so duplicate names are allowed.
    /// </summary>
    public string? Name { get => this.name; set => this.SetProperty(ref this.name, value); }
    private string? name;

    public void Configure(EntityTypeBuilder<UnavailableBlockCategory> entity)
    {
        this.Configure<UnavailableBlockCategory>(entity);
    }
}
