/*
 * Owned component holding lists of allowed and prohibited content types and file extensions as
 * strings; EF stores an owned type's columns in the table of the entity that owns it.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities
{
    [Owned]
    public class FileTypeSetting : DataComponent
    {
        /// <summary>
        /// Starts as true for every new instance and is marked Required along with the project's
        /// DataComponentDefined attribute.
        /// </summary>
        [DataComponentDefined]
        [Required]
        public bool Defined
        {
            get => field;
            set => SetProperty(ref field, value);
        } = true;

        public string? AllowContentTypes
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public string? AllowFileExtensions
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public string? ProhibitContentTypes
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        public string? ProhibitFileExtensions
        {
            get => field;
            set => SetProperty(ref field, value);
        }
    }
}
