/*
 * Holds a date-and-time field value, overriding Value from EavValue<DateTime> and reusing its
 * shared mapping unchanged.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public abstract class EavDatetime : EavValue<DateTime>
    {
        /// <summary>
        /// A non-nullable DateTime, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        private DateTime _value;

        public override DateTime Value { get => _value; set => SetProperty(ref _value, value); }

        protected void Configure<TEntity>(EntityTypeBuilder<TEntity> entity) where TEntity : EavDatetime
        {
            Configure<TEntity, DateTime>(entity);
        }
    }
}
