/*
 * Holds four flags that choose at which asset operations attribute-value validation is enforced.
 * As an owned type, it is stored inside its owner's row.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities
{
    [Owned]
    public class AssetSetting : DataComponent
    {
        /// <summary>
        /// The flags are nullable in C#, but Required makes EF map non-nullable columns and makes
        /// validation reject null.
        /// </summary>
        [Required]
        public bool? EnforceEavValidationOnContractAdd { get; set => this.SetProperty(ref field, value, nameof(EnforceEavValidationOnContractAdd)); }
        [Required]
        public bool? EnforceEavValidationOnCreate { get; set => this.SetProperty(ref field, value, nameof(EnforceEavValidationOnCreate)); }
        [Required]
        public bool? EnforceEavValidationOnEdit { get; set => this.SetProperty(ref field, value, nameof(EnforceEavValidationOnEdit)); }
        [Required]
        public bool? EnforceEavValidationOnStateChange { get; set => this.SetProperty(ref field, value, nameof(EnforceEavValidationOnStateChange)); }
    }
}
