/*
 * Stores a named production line with a free-text description; it has no relationships of its own.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class ProductionLine : EntityWithId, IEntityTypeConfiguration<ProductionLine>
{
  private string _description;
  /// <summary>
  /// The 8000-character limit sets the column length for the description.
  /// </summary>
  [MaxLength(8000)]
  public string Description { get => _description; set => SetProperty(ref _description, value); }
  private string _name;
  public string Name { get => _name; set => SetProperty(ref _name, value); }
  public void Configure(EntityTypeBuilder<ProductionLine> entity)
  {
    // Only the shared base configuration applies here; no indexes or keys are added.
    base.Configure(entity);
  }
}
