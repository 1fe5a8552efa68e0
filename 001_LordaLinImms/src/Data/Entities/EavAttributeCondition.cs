using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Base class for field conditions.
    /// </summary>
    public abstract class EavAttributeCondition : EntityWithId
    {
        private EavAttribute? _attribute;
        private int _widgetOrder;

        public long? AttributeId { get; set; }

        /// <summary>
        /// Field to evaluated against this condition
        /// </summary>
        public EavAttribute? Attribute { get => _attribute; set => SetProperty(ref _attribute, value); }
        /// ///
        /// For Textbox Eav Datatype, actual fields in the evaluation of the condition vs this value.
        /// For Choice or List Eav Datatype, used in the widget to display the conditions, this determines order
        ///
        public int WidgetOrder { get => _widgetOrder; set => SetProperty(ref _widgetOrder, value); }

        /// <summary>
        /// Subclasses call this from their own Configure so the shared Attribute link is mapped
        /// once for every condition type.
        /// </summary>
        protected void Configure<T>(EntityTypeBuilder<T> entity) where T : EavAttributeCondition
        {
            base.Configure(entity);
            // Restrict blocks deleting an attribute while any condition still points to it; those
            // conditions must be removed first.
            entity.HasOne(p => p.Attribute).WithMany().HasForeignKey(p => p.AttributeId).OnDelete(DeleteBehavior.Restrict);
        }
    }
}
