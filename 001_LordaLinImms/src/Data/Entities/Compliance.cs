/*
 * An owned component holding a compliance flag and an optional message of up to 8000 characters.
 * By default it is stored alongside its owning entity.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

[Owned]
public class Compliance : DataComponent
{
    private string? _complianceMessage;
    private bool _nonCompliant;
    /// <summary>
    /// A newly created instance starts with Defined set to true.
    /// </summary>
    private bool _defined = true;

    [DataComponentDefined]
    [Required]
    public bool Defined
    {
        get => _defined;
        set => SetProperty(ref _defined, value);
    }

    [MaxLength(8000)]
    public string? ComplianceMessage
    {
        get => _complianceMessage;
        set => SetProperty(ref _complianceMessage, value);
    }

    [Required]
    public bool NonCompliant
    {
        get => _nonCompliant;
        set => SetProperty(ref _nonCompliant, value);
    }
}
