using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Models;
 

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Conditions based on Eav Choice attributes to restrict which fields, associations, permissions and contracts appear
    /// in the user interface
    /// </summary>
    public abstract class EavAttributeConditionChoice : EavAttributeCondition
    {
        private AttributeChoice? _choice;

        /// <summary>
        /// ID to restrict the condition to only one choice option
        /// </summary>

        public long? ChoiceId { get; set; }

        /// <summary>
        /// Choice to restrict the condition to only one choice option
        /// </summary>
        public AttributeChoice? Choice { get => _choice; set => SetProperty(ref _choice, value); }

        protected void Configure<T>(EntityTypeBuilder<T> entity) where T : EavAttributeConditionChoice
        {
            base.Configure(entity);
            // A choice option cannot be deleted while a condition still refers to it.
            entity.HasOne(p => p.Choice).WithMany().HasForeignKey(p => p.ChoiceId).OnDelete(DeleteBehavior.Restrict);
        }

        /// <summary>
        /// Both Attribute and Choice are asserted non-null, so they must be loaded before this is
        /// called or the model gets nulls.
        /// </summary>
        public CustomFieldChoiceConditionModel ToCustomFieldChoiceConditionModel() => new() { Attribute = Attribute!, Choice = Choice! };
    }
}
