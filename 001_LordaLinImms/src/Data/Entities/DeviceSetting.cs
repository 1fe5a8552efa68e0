/*
 * Holds four flags for when EAV validation is enforced, as an EF Core owned type stored with
 * whichever entity contains it rather than as a separate entity with its own key.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

[Owned]
public class DeviceSetting : DataComponent
{
    private bool? _enforceEavValidationOnContractAdd;
    private bool? _enforceEavValidationOnCreate;
    private bool? _enforceEavValidationOnEdit;
    private bool? _enforceEavValidationOnStateChange;

    /// <summary>
    /// The properties are bool? but carry [Required], so EF Core maps the columns as non-nullable
    /// and data-annotation validation rejects null; each must be set to true or false before
    /// saving.
    /// </summary>
    [Required]
    public bool? EnforceEavValidationOnContractAdd { get => _enforceEavValidationOnContractAdd; set => this.SetProperty(ref _enforceEavValidationOnContractAdd, value, nameof(EnforceEavValidationOnContractAdd)); }
    [Required]
    public bool? EnforceEavValidationOnCreate { get => _enforceEavValidationOnCreate; set => this.SetProperty(ref _enforceEavValidationOnCreate, value, nameof(EnforceEavValidationOnCreate)); }
    [Required]
    public bool? EnforceEavValidationOnEdit { get => _enforceEavValidationOnEdit; set => this.SetProperty(ref _enforceEavValidationOnEdit, value, nameof(EnforceEavValidationOnEdit)); }
    [Required]
    public bool? EnforceEavValidationOnStateChange { get => _enforceEavValidationOnStateChange; set => this.SetProperty(ref _enforceEavValidationOnStateChange, value, nameof(EnforceEavValidationOnStateChange)); }
}
