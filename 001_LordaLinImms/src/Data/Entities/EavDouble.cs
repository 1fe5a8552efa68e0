/*
 * Holds a floating-point field value, overriding Value from EavValue<double> and reusing its
 * shared mapping unchanged.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public abstract class EavDouble : EavValue<double>
    {
        /// <summary>
        /// Non-nullable, so an unset value reads as 0 rather than null.
        /// </summary>
        private double _value;

         public override double Value { get => _value; set => SetProperty(ref _value, value); }

        protected void Configure<TEntity>(EntityTypeBuilder<TEntity> entity) where TEntity : EavDouble
        {
            Configure<TEntity, double>(entity);
        }
    }
}
