using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Conditions based on Eav Choice attributes to restrict which fields, associations, permissions and contracts appear
    /// in the user interface
    /// </summary>
    public abstract class EavConditionChoice : EntityWithId
    {
        private EavAssociation? _association;
        private AttributeChoice? _choice;
        private int _widgetOrder;

        /// <summary>
        /// Field to evaluated against this condition
        /// </summary>
        [Required]
        public long AssociationId { get; set; }
        public EavAssociation? Association { get => _association; set => SetProperty(ref _association, value); }
        /// <summary>
        /// ID to restrict the condition to only one choice option
        /// </summary>
        [Required]
        public long ChoiceId { get; set; }

        /// <summary>
        /// Choice to restrict the condition to only one choice option
        /// </summary>
        public AttributeChoice? Choice { get => _choice; set => SetProperty(ref _choice, value); }
        /// ///
        /// For Textbox Eav Datatype, actual fields in the evaluation of the condition vs this value.
        /// For Choice or List Eav Datatype, used in the widget to display the conditions, this determines order
        ///
        public int WidgetOrder { get => _widgetOrder; set => SetProperty(ref _widgetOrder, value); }

        /// <summary>
        /// Unlike EavAttributeCondition, this condition hangs off an association, and both
        /// AssociationId and ChoiceId are required.
        /// </summary>
        protected void Configure<T>(EntityTypeBuilder<T> entity) where T : EavConditionChoice
        {
            base.Configure(entity);
            
                // A choice cannot be deleted while a condition uses it.
                entity.HasOne(p => p.Choice).WithMany().HasForeignKey(p => p.ChoiceId).OnDelete(DeleteBehavior.Restrict);
                // An association can hold at most one condition for each choice, so inserting a
                // duplicate pair fails at the database.
                entity.HasIndex(p => new { p.AssociationId, p.ChoiceId }).IsUnique();
            
        }

        /// <summary>
        /// Association, its Attribute and Choice must all be loaded first; the null-forgiving
        /// operators mean a missing Association throws and missing others pass nulls on.
        /// </summary>
        public CustomFieldChoiceConditionModel ToCustomFieldChoiceConditionModel() => new() { Attribute = Association!.Attribute!, Choice = Choice! };
    }
}
