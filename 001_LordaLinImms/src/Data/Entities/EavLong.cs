/*
 * Holds an integer field value, overriding Value from EavValue<long> and reusing its shared
 * mapping unchanged.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public abstract class EavLong : EavValue<long>
    {
        /// <summary>
        /// Non-nullable, so an unset value reads as 0 rather than null.
        /// </summary>
        private long _value;

        public override long Value { get => _value; set => SetProperty(ref _value, value); }

        protected void Configure<TEntity>(EntityTypeBuilder<TEntity> entity) where TEntity : EavLong
        {
            Configure<TEntity, long>(entity);
        }
    }
}
