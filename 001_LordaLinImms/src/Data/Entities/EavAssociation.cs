/*
 * Defines the shared shape of an association in the entity-attribute-value model: the EavAttribute
 * it refers to, a default given as text, a file or a choice, a formula, a field behavior, a
 * maximum instance count and a unique UUID. Concrete subclasses supply their own entity
 * configuration and call the protected Configure to add the shared relationships and indexes.
 * ToCustomFieldTypeAttributeModel turns a loaded association into a CustomFieldTypeAttributeModel,
 * and the generic subclass narrows Attribute to one attribute type.
 */
#nullable enable
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities
{
    using LordaLin.Imms.Client;
    /// <summary>
    /// Abstract, so only subclasses can be instantiated.
    /// </summary>
    public abstract class EavAssociation : EntityWithId, IHasUUID
    {
        private EavAttribute? attribute;
        private FieldBehavior? behavior;
        private AttributeChoice? choiceDefaultValue;
        private FileMetaData? defaultFile;
        private string? defaultValue;
        private string? formula;
        private int? instanceCountMax;
        private DateTime? lastModified;
        private string? uuid;

        /// <summary>
        /// The shared Configure sets up no relationship or delete rule for Attribute.
        /// </summary>
        public long? AttributeId { get; set; }
        public EavAttribute? Attribute 
        {
            get => attribute;
            set => SetProperty(ref attribute, value, nameof(Attribute));
        }
        public FieldBehavior? Behavior
        {
            get => behavior;
            set => SetProperty(ref behavior, value, nameof(Behavior));
        }
        public long? ChoiceDefaultValueId { get; set; }
        public AttributeChoice? ChoiceDefaultValue
        {
            get => choiceDefaultValue;
            set => SetProperty(ref choiceDefaultValue, value, nameof(ChoiceDefaultValue));
        }
        public long? DefaultFileId { get; set; }
        public FileMetaData? DefaultFile
        {
            get => defaultFile;
            set => SetProperty(ref defaultFile, value, nameof(DefaultFile));
        }
        /// <summary>
        /// Text defaults may be far longer than formulas, which are capped at 8000 characters.
        /// </summary>
        [MaxLength(10485760)]
        public string? DefaultValue
        {
            get => defaultValue;
            set => SetProperty(ref defaultValue, value, nameof(DefaultValue));
        }
        [MaxLength(8000)]
        public string? Formula
        {
            get => formula;
            set => SetProperty(ref formula, value, nameof(Formula));
        }
        public int? InstanceCountMax
        {
            get => instanceCountMax;
            set => SetProperty(ref instanceCountMax, value, nameof(InstanceCountMax));
        }
        public DateTime? LastModified
        {
            get => lastModified;
            set => SetProperty(ref lastModified, value, nameof(LastModified));
        }
        [MaxLength(36)]
        public string? Uuid
        {
            get => uuid;
            set => SetProperty(ref uuid, value, nameof(Uuid));
        }

        /// <summary>
        /// Protected and generic so that a subclass can pass its own typed builder, and it runs the
        /// EntityWithId base configuration first.
        /// </summary>
        protected void Configure<T>(EntityTypeBuilder<T> entity) where T : EavAssociation
        {
            base.Configure(entity);
            // Deleting the referenced choice or file only clears the default reference, and the
            // association survives.
            entity.HasOne(p => p.ChoiceDefaultValue).WithMany().HasForeignKey(p => p.ChoiceDefaultValueId).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.DefaultFile).WithMany().HasForeignKey(p => p.DefaultFileId).OnDelete(DeleteBehavior.SetNull);
            // Each Uuid may be used by only one row.
            entity.HasIndex(p => p.Uuid).IsUnique();
            // Behavior is stored by enum name, so renaming an enum member leaves existing rows
            // with values that no longer convert.
            entity
                .Property(p => p.Behavior)
                .HasConversion<string>();
        }

        /// <summary>
        /// The default is taken from the first non-null of DefaultValue, DefaultFile, then
        /// ChoiceDefaultValue, so a stored text value hides any file or choice. When isEditable is
        /// false the behaviour is forced to ReadOnly, and otherwise a null Behavior becomes Hidden.
        /// Order is read from Attribute when this is not a WorkFormAttribute, which requires
        /// Attribute to be loaded.
        /// </summary>
        public virtual LordaLin.Imms.Models.CustomFieldTypeAttributeModel ToCustomFieldTypeAttributeModel(WorkFormSection? section = null, bool isEditable = true) => new()
        {
            Id = Id,
            Attribute = Attribute,
            DefaultValue = (object?)DefaultValue ?? (object?)DefaultFile ?? ChoiceDefaultValue,
            InstanceCountMax = InstanceCountMax,
            DefaultBehavior = isEditable ? Behavior ?? FieldBehavior.Hidden : FieldBehavior.ReadOnly,
            Order = this is WorkFormAttribute m ? m.Order ?? 0 : Attribute.Order ?? 0,
            ObjectName = GetType().Name,
            IsVisibleForEmptyContracts = true,
            Section = section,
            FieldPath = null,
            EavAssociationSyncId = this.SyncId
        };
    }

    /// <summary>
    /// Gives subclasses a typed Attribute while keeping a single backing field in the base class.
    /// </summary>
    public class EavAssociation<TEavAttribute> : EavAssociation where TEavAttribute : EavAttribute
    {
        /// <summary>
        /// This hides rather than overrides the base property, so code holding an EavAssociation
        /// reference sees the untyped one. The getter's cast throws InvalidCastException if the
        /// base field holds some other EavAttribute subtype, for example one assigned through the
        /// base property.
        /// </summary>
        public new TEavAttribute? Attribute
        {
            get => (TEavAttribute?)base.Attribute;
            set => base.Attribute = value;
        }
    }
}
