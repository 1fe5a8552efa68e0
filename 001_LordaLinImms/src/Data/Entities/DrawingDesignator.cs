/*
 * Holds the parts of a drawing designator as an owned value: it has no key of its own and exists
 * only as part of the entity that owns it. Each setter passes its property name to SetProperty
 * from DataComponent. The static Configure method has to be applied from the owner's OwnsOne or
 * OwnsMany setup, because only that supplies an OwnedNavigationBuilder.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities
{
    [Owned]
    public class DrawingDesignator : DataComponent
    {
        private DrawingNCSEnumsDiscipline? discipline;
        private string? modifier;
        private string? revision;
        private int? sequenceNumber;
        private DrawingNCSEnumsType? type;

        public DrawingNCSEnumsDiscipline? Discipline
        {
            get => discipline;
            set => SetProperty(ref discipline, value, nameof(Discipline));
        }

        [MaxLength(4)]
        public string? Modifier
        {
            get => modifier;
            set => SetProperty(ref modifier, value, nameof(Modifier));
        }

        [MaxLength(128)]
        public string? Revision
        {
            get => revision;
            set => SetProperty(ref revision, value, nameof(Revision));
        }

        public int? SequenceNumber
        {
            get => sequenceNumber;
            set => SetProperty(ref sequenceNumber, value, nameof(SequenceNumber));
        }

        /// <summary>
        /// Required makes the column mandatory even though the property type is nullable.
        /// </summary>
        [Required]
        public DrawingNCSEnumsType? Type
        {
            get => type;
            set => SetProperty(ref type, value, nameof(Type));
        }

        /// <summary>
        /// Both enums are stored as their member names rather than as numbers.
        /// </summary>
        public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, DrawingDesignator> entity) where TEntity : class
        {
            entity.Property(p => p.Discipline).HasConversion<string>();
            entity.Property(p => p.Type).HasConversion<string>();
        }
    }
}
