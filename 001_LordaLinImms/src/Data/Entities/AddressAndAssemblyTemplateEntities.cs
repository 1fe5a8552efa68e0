/*
 * Defines Entity Framework Core mappings for a postal address value and for assembly templates
 * built from a tree of elements. Address is an owned component stored inside its owner's row, and
 * it formats itself into a printable multi-line string. AssemblyTemplate holds the template
 * header, while AssemblyTemplateElement rows form a parent/child tree under a template and point
 * at peer elements, port types and link types. Each entity's Configure method first runs the base
 * configuration and then declares its foreign keys and delete rules. The attribute-value entities
 * hang typed values and choice conditions off an element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Reflection.Metadata;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Owned type, so its columns are stored in the owning entity's table and it has no key of its
    /// own. Every setter routes through SetProperty from the base class.
    /// </summary>
    [Owned]
    public class Address : DataComponent
    {
        /// <summary>
        /// Starts as true, so a newly created address counts as defined until the flag is cleared.
        /// </summary>
        private bool defined = true;
        private string address1;
        private string address2;
        private string city;
        private InternationalCountry? country;
        private InternationalRegion? region;
        private string region2;
        private bool? validated;
        private string zipCode;

        /// <summary>
        /// Hides the base class Defined member with one that is stored as a required column.
        /// </summary>
        [DataComponentDefined]
        [Required]
        public new bool Defined { get => defined; set => SetProperty(ref defined, value); }
        public string Address1 { get => address1; set => SetProperty(ref address1, value); }
        public string Address2 { get => address2; set => SetProperty(ref address2, value); }
        public string City { get => city; set => SetProperty(ref city, value); }
        public InternationalCountry? Country { get => country; set => SetProperty(ref country, value); }
        public InternationalRegion? Region { get => region; set => SetProperty(ref region, value); }
        public string Region2 { get => region2; set => SetProperty(ref region2, value); }
        public bool? Validated { get => validated; set => SetProperty(ref validated, value); }
        public string ZipCode { get => zipCode; set => SetProperty(ref zipCode, value); }

        /// <summary>
        /// Built again from the current fields on every read, and it has no setter of its own.
        /// </summary>
        public string PlaceAddress => GetPlaceAddress();

        /// <summary>
        /// Called with the owned-navigation builder from an owner's configuration. Converting both
        /// enums to strings stores their member names instead of their numeric values, so
        /// reordering the enum members does not change what stored rows mean.
        /// </summary>
        public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, Address> entity) where TEntity : class {
            entity.Property(p => p.Country).HasConversion<string>();
            entity.Property(p => p.Region).HasConversion<string>();
        }

        /// <summary>
        /// Builds up to three lines: the street lines, then "city, region, zip", then the country
        /// in upper case. For example, Address1 "12 Main St", a blank Address2, City "Lyon",
        /// ZipCode "69001" and no region or country give "12 Main St", a newline, and "Lyon,
        /// 69001".
        /// </summary>
        private string GetPlaceAddress() {
            var address = new StringBuilder();
            // Blank or whitespace-only parts are skipped, so no empty lines are written.
            if (!String.IsNullOrWhiteSpace(Address1)) address.AppendLine(Address1);
            if (!String.IsNullOrWhiteSpace(Address2)) address.AppendLine(Address2);
            var subparts = new List<string>();
            if (!String.IsNullOrWhiteSpace(City)) subparts.Add(City);
            if (Region.HasValue) {
                // Looks up the region in the mapper and uses its abbreviation, not the enum name.
                var region = Client.Utilities.InternationalRegionMapper.GetEntry(Region.Value);
                // A region that maps to the Unknown entry adds nothing to the line.
                if (!region.Equals(Client.Utilities.InternationalRegionEntry.Unknown)) subparts.Add(region.Abbreviated);
            }
            if (!String.IsNullOrWhiteSpace(ZipCode)) subparts.Add(ZipCode);
            // The city/region/zip line is written only when at least one of those parts is
            // present.
            if (subparts.Any()) address.AppendLine(String.Join(", ", subparts));
            // The country is appended without a newline because it is the last part, and it uses
            // the enum member's name in upper case.
            if (Country.HasValue) address.Append(Country.Value.ToString().ToUpper());
            // Trim removes the trailing newline left by AppendLine when no country follows, and it
            // turns an address with nothing set into an empty string.
            return address.ToString().Trim();
        }
    }
    /// <summary>
    /// Header row for a template. Its elements point back to it through
    /// AssemblyTemplateElement.Template.
    /// </summary>
    public class AssemblyTemplate : EntityWithId, IEntityTypeConfiguration<AssemblyTemplate>
    {
        private DateTime? created;
        private User? createdBy;
        private DeviceType? deviceType;
        private ICollection<AssemblyTemplateElement>? elements;
        private int revision;
        private bool singleLocation;

        public DateTime? Created { get => created; set => SetProperty(ref created, value); }
        /// <summary>
        /// Foreign key for CreatedBy. It is nullable because deleting the user sets it to null.
        /// </summary>
        public long? CreatedById { get; set; }

        public User? CreatedBy { get => createdBy; set => SetProperty(ref createdBy, value); }
        /// <summary>
        /// Foreign key for DeviceType. Deleting the device type deletes its templates.
        /// </summary>
        public long? DeviceTypeId { get; set; }

        public DeviceType? DeviceType { get => deviceType; set => SetProperty(ref deviceType, value); }

        [InverseProperty(nameof(AssemblyTemplateElement.Template))]
        public ICollection<AssemblyTemplateElement>? Elements { get => elements; set => SetProperty(ref elements, value); }
        public int Revision {get => revision; set => SetProperty(ref revision, value);}
        public bool SingleLocation { get => singleLocation; set => SetProperty(ref singleLocation, value); }
        /// <summary>
        /// Runs the base EntityWithId configuration before adding this entity's relationships.
        /// </summary>
        public void Configure(EntityTypeBuilder<AssemblyTemplate> entity)
        {
            this.Configure<AssemblyTemplate>(entity);
            // WithMany() without an argument gives the user no collection of templates, so the
            // relationship can only be navigated from the template side.
            entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(DeleteBehavior.SetNull);
            // Pairs with DeviceType.Templates. With Cascade, removing a device type also removes
            // its templates and, through the Template cascade on elements, their elements.
            entity.HasOne(p => p.DeviceType).WithMany(p => p.Templates).HasForeignKey(p => p.DeviceTypeId).OnDelete(DeleteBehavior.Cascade);
        }
    }
    /// <summary>
    /// One node in a template's element tree. Parent and Children link nodes in the same template.
    /// ElementPeer, FollowLinkPeer and TargetElementPeer are further self-references to other
    /// elements.
    /// </summary>
    public class AssemblyTemplateElement : EntityWithId, IEntityTypeConfiguration<AssemblyTemplateElement>, INamed, IDescribed, IHasUUID, ICanBeDisabled
    {
        private bool changeDirection;
        private ICollection<AssemblyTemplateElement>? children;
        private ICollection<AssemblyTemplateElementAttributeChoiceCondition>? choiceConditions;
        private ICollection<AssemblyTemplateElementAttributeChoice>? choiceAttributes;
        private string? description;
        private bool disabled;
        private string? displayName;
        private ICollection<AssemblyTemplateElementAttributeDouble>? doubleAttributes;
        private AssemblyTemplateElement? elementPeer;
        private DeviceType? elementPortType;
        private ICollection<AssemblyTemplateElementAttributeFile>? fileAttributes;
        private AssemblyTemplateElement? followLinkPeer;
        private bool initDeviceAttributes;
        private ICollection<AssemblyTemplateElementLinkEavValueMatch>? linkAttributeMatch;
        private AssemblyLinkRule? linkRule;
        private ICollection<AssemblyTemplateElementLinkTargetType>? linkTargetTypes;
        private DeviceLinkType? linkType;
        private ICollection<AssemblyTemplateElementAttributeLong>? longAttributes;
        private bool multiInstance;
        private string? name;
        private bool nameOnly;
        private int? order;
        private AssemblyTemplateElement? parent;
        private int quantity;
        private bool requireMatchedAttributes;
        private bool required;
        private ICollection<AssemblyTemplateElementAttributeString>? stringAttributes;
        private AssemblyTemplateElement? targetElementPeer;
        private DeviceType? targetPortType;
        private AssemblyTemplate? template;
        private ICollection<AssemblyTemplateElementAttributeDatetime>? timeAttributes;
        private DeviceType? type;
        private string? uuid;

        public bool ChangeDirection { get => changeDirection; set => SetProperty(ref changeDirection, value); }
        [InverseProperty(nameof(AssemblyTemplateElement.Parent))]
        public ICollection<AssemblyTemplateElement>? Children { get => children; set => SetProperty(ref children, value); }
        [InverseProperty(nameof(AssemblyTemplateElementAttributeChoiceCondition.TemplateElement))]
        public ICollection<AssemblyTemplateElementAttributeChoiceCondition>? ChoiceConditions { get => choiceConditions; set => SetProperty(ref choiceConditions, value); }
        /// <summary>
        /// BackingField is needed because the field names (choiceAttributes, doubleAttributes and
        /// so on) do not match the property names (ChoiceFields, DoubleFields and so on), so EF
        /// Core would not find these fields by convention. The same applies to the other *Fields
        /// collections.
        /// </summary>
        [InverseProperty(nameof(AssemblyTemplateElementAttributeChoice.Element))]
        [BackingField(nameof(choiceAttributes))]
        public ICollection<AssemblyTemplateElementAttributeChoice>? ChoiceFields { get => choiceAttributes; set => SetProperty(ref choiceAttributes, value); }
        [MaxLength(4096)]
        public string? Description { get => description; set => SetProperty(ref description, value); }
        public bool Disabled { get => disabled; set => SetProperty(ref disabled, value); }
        [MaxLength(2048)]
        public string? DisplayName { get => displayName; set => SetProperty(ref displayName, value); }
        [InverseProperty(nameof(AssemblyTemplateElementAttributeDouble.Element))]
        [BackingField(nameof(doubleAttributes))]
        public ICollection<AssemblyTemplateElementAttributeDouble>? DoubleFields { get => doubleAttributes; set => SetProperty(ref doubleAttributes, value); }
        /// <summary>
        /// The three peer foreign keys (ElementPeerId, FollowLinkPeerId, TargetElementPeerId) are
        /// nullable and are set to null when the referenced element is deleted.
        /// </summary>
        public long? ElementPeerId { get; set; }

        public AssemblyTemplateElement? ElementPeer { get => elementPeer; set => SetProperty(ref elementPeer, value); }
        public long? ElementPortTypeId { get; set; }
        public DeviceType? ElementPortType { get => elementPortType; set => SetProperty(ref elementPortType, value); }
        [InverseProperty(nameof(AssemblyTemplateElementAttributeFile.Element))]
        [BackingField(nameof(fileAttributes))]
        public ICollection<AssemblyTemplateElementAttributeFile>? FileFields { get => fileAttributes; set => SetProperty(ref fileAttributes, value); }
        public long? FollowLinkPeerId { get; set; }

        public AssemblyTemplateElement? FollowLinkPeer { get => followLinkPeer; set => SetProperty(ref followLinkPeer, value); }

        public bool InitDeviceAttributes { get => initDeviceAttributes; set => SetProperty(ref initDeviceAttributes, value); }
        [InverseProperty(nameof(AssemblyTemplateElementLinkEavValueMatch.TemplateElement))]
        public ICollection<AssemblyTemplateElementLinkEavValueMatch>? LinkAttributeMatch { get => linkAttributeMatch; set => SetProperty(ref linkAttributeMatch, value); }
        public AssemblyLinkRule? LinkRule { get => linkRule; set => SetProperty(ref linkRule, value); }
        [InverseProperty(nameof(AssemblyTemplateElementLinkTargetType.TemplateElement))]
        public ICollection<AssemblyTemplateElementLinkTargetType>? LinkTargetTypes { get => linkTargetTypes; set => SetProperty(ref linkTargetTypes, value); }
        public long? LinkTypeId { get; set; }
        public DeviceLinkType? LinkType { get => linkType; set => SetProperty(ref linkType, value); }
        [InverseProperty(nameof(AssemblyTemplateElementAttributeLong.Element))]
        [BackingField(nameof(longAttributes))]
        public ICollection<AssemblyTemplateElementAttributeLong>? LongFields { get => longAttributes; set => SetProperty(ref longAttributes, value); }
        public bool MultiInstance { get => multiInstance; set => SetProperty(ref multiInstance, value); }
        [MaxLength(2048)]
        public string? Name { get => name; set => SetProperty(ref name, value); }
        public bool NameOnly { get => nameOnly; set => SetProperty(ref nameOnly, value); }
        /// <summary>
        /// Nullable, so elements can exist with no defined position among their siblings.
        /// </summary>
        public int? Order { get => order; set => SetProperty(ref order, value); }
        public long? ParentId { get; set; }

        public AssemblyTemplateElement? Parent { get => parent; set => SetProperty(ref parent, value); }
        public int Quantity { get => quantity; set => SetProperty(ref quantity, value); }
        public bool RequireMatchedAttributes { get => requireMatchedAttributes; set => SetProperty(ref requireMatchedAttributes, value); }
        public bool Required { get => required; set => SetProperty(ref required, value); }
        [InverseProperty(nameof(AssemblyTemplateElementAttributeString.Element))]
        [BackingField(nameof(stringAttributes))]
        public ICollection<AssemblyTemplateElementAttributeString>? StringFields { get => stringAttributes; set => SetProperty(ref stringAttributes, value); }
        public long? TargetElementPeerId { get; set; }

        public AssemblyTemplateElement? TargetElementPeer { get => targetElementPeer; set => SetProperty(ref targetElementPeer, value); }
        public long? TargetPortTypeId { get; set; }

        public DeviceType? TargetPortType { get => targetPortType; set => SetProperty(ref targetPortType, value); }
        public long? TemplateId { get; set; }

        public AssemblyTemplate? Template { get => template; set => SetProperty(ref template, value); }
        [InverseProperty(nameof(AssemblyTemplateElementAttributeDatetime.Element))]
        [BackingField(nameof(timeAttributes))]
        public ICollection<AssemblyTemplateElementAttributeDatetime>? TimeFields { get => timeAttributes; set => SetProperty(ref timeAttributes, value); }
        public long? TypeId { get; set; }

        public DeviceType? Type { get => type; set => SetProperty(ref type, value); }
        /// <summary>
        /// 36 characters is exactly enough for a GUID written in its hyphenated text form.
        /// </summary>
        [MaxLength(36)]
        public string? Uuid { get => uuid; set => SetProperty(ref uuid, value); }

        /// <summary>
        /// Registers every self-reference and device-type reference with an explicit foreign key,
        /// because one entity has several navigations to AssemblyTemplateElement and to DeviceType,
        /// and convention alone could not tell them apart.
        /// </summary>
        public void Configure(EntityTypeBuilder<AssemblyTemplateElement> entity)
        {
            this.Configure<AssemblyTemplateElement>(entity);
            entity.HasOne(p => p.ElementPeer).WithMany().HasForeignKey(p => p.ElementPeerId).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.ElementPortType).WithMany().HasForeignKey(p => p.ElementPortTypeId).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.FollowLinkPeer).WithMany().HasForeignKey(p => p.FollowLinkPeerId).OnDelete(DeleteBehavior.SetNull);
            // Stores the link rule enum by member name, the same way Address stores Country and
            // Region.
            entity.Property(p => p.LinkRule).HasConversion<string>();
            entity.HasOne(p => p.LinkType).WithMany().HasForeignKey(p => p.LinkTypeId).OnDelete(DeleteBehavior.SetNull);
            // SetNull here means deleting a parent element leaves its children in place with no
            // parent, instead of deleting the whole subtree.
            entity.HasOne(p => p.Parent).WithMany(p => p.Children).HasForeignKey(p => p.ParentId).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.TargetElementPeer).WithMany().HasForeignKey(p => p.TargetElementPeerId).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.TargetPortType).WithMany().HasForeignKey(p => p.TargetPortTypeId).OnDelete(DeleteBehavior.SetNull);
            // Cascade: deleting a template deletes all of its elements.
            entity.HasOne(p => p.Template).WithMany(p => p.Elements).HasForeignKey(p => p.TemplateId).OnDelete(DeleteBehavior.Cascade);
            // Unlike the port types, the element's own Type cascades, so deleting that device type
            // deletes the elements of that type.
            entity.HasOne(p => p.Type).WithMany().HasForeignKey(p => p.TypeId).OnDelete(DeleteBehavior.Cascade);
        }
    }
    /// <summary>
    /// Choice-typed attribute value attached to one template element. The Uuid, AttributeId and
    /// ValueId members come from EavChoiceValue.
    /// </summary>
    public class AssemblyTemplateElementAttributeChoice : EavChoiceValue, IEntityTypeConfiguration<AssemblyTemplateElementAttributeChoice>
    {
        private AssemblyTemplateElement? element;

        public long? ElementId { get; set; }
        public AssemblyTemplateElement? Element { get => element; set => SetProperty(ref element, value); }
        public void Configure(EntityTypeBuilder<AssemblyTemplateElementAttributeChoice> entity)
        {
            this.Configure<AssemblyTemplateElementAttributeChoice>(entity);
            // Pairs with the element's ChoiceFields collection. Deleting the element deletes its
            // choice values.
            entity.HasOne(p => p.Element).WithMany(p => p.ChoiceFields).HasForeignKey(p => p.ElementId).OnDelete(DeleteBehavior.Cascade);
            // A unique index, so two choice values cannot share a Uuid. An insert with a duplicate
            // Uuid fails at the database.
            entity.HasIndex(p => p.Uuid).IsUnique();
            // A non-unique composite index that speeds up lookups by attribute and value together.
            // The same pair may appear on several elements.
            entity.HasIndex(p => new { p.AttributeId, p.ValueId });
        }
    }

    /// <summary>
    /// Links a template element to an AttributeChoice. No foreign-key properties are declared, so
    /// EF Core's conventions add shadow keys for Choice and TemplateElement.
    /// </summary>
    public class AssemblyTemplateElementAttributeChoiceCondition : EntityWithId, IEntityTypeConfiguration<AssemblyTemplateElementAttributeChoiceCondition>
    {
        private AttributeChoice? choice;
        private AssemblyTemplateElement? templateElement;

        public AttributeChoice? Choice { get => choice; set => SetProperty(ref choice, value); }
        public AssemblyTemplateElement? TemplateElement { get => templateElement; set => SetProperty(ref templateElement, value); }
        public void Configure(EntityTypeBuilder<AssemblyTemplateElementAttributeChoiceCondition> entity)
        {
            // Only the base configuration runs here. The TemplateElement side gets its inverse
            // from the InverseProperty on AssemblyTemplateElement.ChoiceConditions, and its delete
            // behaviour is left to the conventions.
            this.Configure<AssemblyTemplateElementAttributeChoiceCondition>(entity);
        }
    }
}
