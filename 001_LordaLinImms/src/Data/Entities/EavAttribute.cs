/*
 * Defines the metadata row for one custom field and supplies its own Entity Framework Core
 * mapping. Each setting sits in a private field and is written through SetProperty, and each
 * related row is reached through a nullable foreign key id paired with a navigation property.
 * Configure maps the class hierarchy to one table split by a string discriminator and stores the
 * two format settings as text. It also wires five optional references that are cleared on delete
 * and requires unique Uuid values. IsFile and RequiresPermission are computed from current
 * property values on every read.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// With OptIn, Newtonsoft.Json writes only members marked JsonProperty; in this class that is
    /// Uuid alone, so every other setting is left out of the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EavAttribute : EntityWithId, IHasUUID, INamed, IDescribed, IHasOrder, IEntityTypeConfiguration<EavAttribute>
    {
        private String _boolNo;
        private String _boolYes;
        private EavAttribute? _boundTo;
        private ICollection<AttributeChoice> _choiceValues;
        private EavDatatype? _datatype;
        private String? _dateFormat;
        private String? _description;
        private EavAttribute? _filterBy;
        private FloatFormat? _floatFormat;
        private String? _format;
        private AttributeGroup? _group;
        private int? _height;
        private Boolean _inlineImage;
        private DateTime? _lastModified;
        private String? _max;
        private int? _maxLength;
        private String? _min;
        private Boolean _multiInstance;
        private String? _name;
        private int? _order;
        private Boolean _ordinalChoice;
        private Permission? _readPermission;
        private String? _regex;
        private String? _regexMessage;
        private Boolean _showEmpty;
        private Boolean _time24Hours;
        private Permission? _updatePermission;
        private String? _uuid;
        private int? _width;

        public String BoolNo { get => _boolNo; set => SetProperty(ref _boolNo, value); }


        public String BoolYes { get => _boolYes; set => SetProperty(ref _boolYes, value); }

        /// <summary>
        /// BoundToId is the stored foreign key and BoundTo the navigation EF Core fills from it;
        /// FilterBy, Group, ReadPermission and UpdatePermission follow the same id and navigation
        /// pairing.
        /// </summary>
        public long? BoundToId { get; set; }
        public EavAttribute? BoundTo { get => _boundTo; set => SetProperty(ref _boundTo, value); }
        /// <summary>
        /// Ties this collection to AttributeChoice.Attribute, so both sides describe one
        /// relationship instead of EF Core inferring a second one.
        /// </summary>
        [InverseProperty(nameof(AttributeChoice.Attribute))]
        public ICollection<AttributeChoice> ChoiceValues { get => _choiceValues; set => SetProperty(ref _choiceValues, value); }
        public EavDatatype? Datatype { get => _datatype; set => SetProperty(ref _datatype, value); }
        public String? DateFormat { get => _dateFormat; set => SetProperty(ref _dateFormat, value); }
        [MaxLength(8000)]
        public String? Description { get => _description; set => SetProperty(ref _description, value); }
        public long? FilterById { get; set; }
        public EavAttribute? FilterBy { get => _filterBy; set => SetProperty(ref _filterBy, value); }
        public FloatFormat? FloatFormat { get => _floatFormat; set => SetProperty(ref _floatFormat, value); }
        public String? Format { get => _format; set => SetProperty(ref _format, value); }
        public long? GroupId { get; set; }
        public AttributeGroup? Group { get => _group; set => SetProperty(ref _group, value); }
        public int? Height { get => _height; set => SetProperty(ref _height, value); }
        public Boolean InlineImage { get => _inlineImage; set => SetProperty(ref _inlineImage, value); }
        public DateTime? LastModified { get => _lastModified; set => SetProperty(ref _lastModified, value); }
        /// <summary>
        /// Min and Max are strings, so any conversion to numbers or dates must happen wherever they
        /// are read.
        /// </summary>
        public String? Max { get => _max; set => SetProperty(ref _max, value); }
        public int? MaxLength { get => _maxLength; set => SetProperty(ref _maxLength, value); }
        public String? Min { get => _min; set => SetProperty(ref _min, value); }
        public Boolean MultiInstance { get => _multiInstance; set => SetProperty(ref _multiInstance, value); }
        public String? Name { get => _name; set => SetProperty(ref _name, value); }
        public int? Order { get => _order; set => SetProperty(ref _order, value); }
        public Boolean OrdinalChoice { get => _ordinalChoice; set => SetProperty(ref _ordinalChoice, value); }
        public long? ReadPermissionId { get; set; }
        public Permission? ReadPermission { get => _readPermission; set => SetProperty(ref _readPermission, value); }
        public String? Regex { get => _regex; set => SetProperty(ref _regex, value); }
        public String? RegexMessage { get => _regexMessage; set => SetProperty(ref _regexMessage, value); }
        public Boolean ShowEmpty { get => _showEmpty; set => SetProperty(ref _showEmpty, value); }
        public Boolean Time24Hours { get => _time24Hours; set => SetProperty(ref _time24Hours, value); }
        public long? UpdatePermissionId { get; set; }
        public Permission? UpdatePermission { get => _updatePermission; set => SetProperty(ref _updatePermission, value); }
        [JsonProperty]
        [MaxLength(36)]
        public String? Uuid { get => _uuid; set => SetProperty(ref _uuid, value); }
        public int? Width { get => _width; set => SetProperty(ref _width, value); }

        public void Configure(EntityTypeBuilder<EavAttribute> entity)
        {
            // Runs the base entity mapping first, then adds the discriminator so subclasses of
            // EavAttribute share this table and are told apart by a string column that is indexed
            // for type-filtered queries.
            base.Configure(entity);
            entity.HasDiscriminator<String>(DiscriminatorColumn);
            entity.HasIndex(DiscriminatorColumn);
            // Both values are stored as text rather than numbers; for an enum that text is the
            // member name, so renaming a member breaks conversion of rows already saved.
            entity.Property(p => p.Datatype).HasConversion<String>();
            entity.Property(p => p.FloatFormat).HasConversion<String>();
            // Each reference uses WithMany() with no inverse collection and SetNull on delete, so
            // removing a referenced attribute, group or permission clears the id here instead of
            // deleting this attribute or blocking the delete.
            entity.HasOne(p => p.BoundTo).WithMany().HasForeignKey(p => p.BoundToId).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.FilterBy).WithMany().HasForeignKey(p => p.FilterById).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.Group).WithMany().HasForeignKey(p => p.GroupId).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.ReadPermission).WithMany().HasForeignKey(p => p.ReadPermissionId).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.UpdatePermission).WithMany().HasForeignKey(p => p.UpdatePermissionId).OnDelete(DeleteBehavior.SetNull);
            // No two attributes may share a Uuid; the 36-character limit fits the hyphenated text
            // form of a GUID.
            entity.HasIndex(p => p.Uuid).IsUnique();
        }

        /// <summary>
        /// True only for File and Signature; a null Datatype yields false.
        /// </summary>
        public Boolean IsFile { get => Datatype == EavDatatype.File || Datatype == EavDatatype.Signature; }

        /// <summary>
        /// Checks the foreign key ids, not the navigations, so a permission assigned only through
        /// ReadPermission or UpdatePermission reads false until EF Core fills in the id.
        /// </summary>
        public Boolean RequiresPermission { get => ReadPermissionId != null || UpdatePermissionId != null; }
    }
}
