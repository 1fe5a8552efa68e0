/*
 * Stores a field value as a reference to one AttributeChoice row rather than as a literal,
 * overriding Value from EavValue<AttributeChoice> and reusing its shared mapping.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    public abstract class EavChoiceValue : EavValue<AttributeChoice>
    {
        private AttributeChoice? _value;

        public long? ValueId { get; set; }
        public override AttributeChoice? Value { get => _value; set => SetProperty(ref _value, value); }

        protected void Configure<TEntity>(EntityTypeBuilder<TEntity> entity) where TEntity : EavChoiceValue
        {
            Configure<TEntity, AttributeChoice>(entity);
            // Restrict blocks deleting a choice that any stored value still uses.
            entity.HasOne(p => p.Value).WithMany().HasForeignKey(p => p.ValueId).OnDelete(DeleteBehavior.Restrict);
        }
    }
}
