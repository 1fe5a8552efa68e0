using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Represents a path with "slug", "/:param/", and "/*/" paths.
/// </summary>
[Owned]
public class MaterializedPath: DataComponent
{
    private string? path;

    [Required]
    public string? Path { get => path; set => SetProperty(ref this.path, value); }
}
