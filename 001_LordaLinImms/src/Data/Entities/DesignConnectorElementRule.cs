/*
 * Maps one rule inside a design connector profile with EF Core. A rule holds an optional owned
 * attribute condition, a device type, a source and a required Uuid of at most 36 characters.
 * Configure runs the shared base setup first. It then stores Source as text, maps Attribute into
 * this entity, and links the rule to its profile and device type.
 */
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DesignConnectorElementRule : EntityWithId, IEntityTypeConfiguration<DesignConnectorElementRule>
{
	private DesignConnectorElementRuleAttribute? _attribute;
	private string? _comment;
	private string? _designElementName;
	private bool _disabled;
	private DesignConnectorProfile? _profile;
	private AuthoritativeSource? _source;
	private DeviceType? _type;
	private string? _uuid;

	public DesignConnectorElementRuleAttribute? Attribute
	{
		get { return this._attribute; }
		set { this.SetProperty(ref this._attribute, value); }
	}

	[MaxLength(8000)]
	public string? Comment
	{
		get { return this._comment; }
		set { this.SetProperty(ref this._comment, value); }
	}

	public string? DesignElementName
	{
		get { return this._designElementName; }
		set { this.SetProperty(ref this._designElementName, value); }
	}

	public bool Disabled
	{
		get { return this._disabled; }
		set { this.SetProperty(ref this._disabled, value); }
	}

	public long? ProfileId
	{
		get;
		set;
	}

	public DesignConnectorProfile? Profile
	{
		get { return this._profile; }
		set { this.SetProperty(ref this._profile, value); }
	}

	public AuthoritativeSource? Source
	{
		get { return this._source; }
		set { this.SetProperty(ref this._source, value); }
	}

	public long? TypeId
	{
		get;
		set;
	}

	public DeviceType? Type
	{
		get { return this._type; }
		set { this.SetProperty(ref this._type, value); }
	}

	[Required, MaxLength(36)]
	public string? Uuid
	{
		get { return this._uuid; }
		set { this.SetProperty(ref this._uuid, value); }
	}

	public void Configure(EntityTypeBuilder<DesignConnectorElementRule> entity)
	{
		Configure<DesignConnectorElementRule>(entity);

		// Source is stored as the enum member's name. Reordering members does not change saved
		// rows, but renaming a member leaves old rows that no longer match it.
		entity.Property(p => p.Source)
				.HasConversion<string>();

		// OwnsOne maps Attribute's columns onto this entity's table. The attribute class's own
		// Configure then adds the text conversion for Operand.
		DesignConnectorElementRuleAttribute
				.Configure(entity.OwnsOne(p => p.Attribute));

		// This pairs with ElementRules on the profile. Both relationships cascade: deleting a
		// profile removes its rules, and deleting a device type also removes every rule that
		// points at it.
		entity.HasOne(p => p.Profile)
				.WithMany(p => p.ElementRules)
				.HasForeignKey(p => p.ProfileId)
				.OnDelete(DeleteBehavior.Cascade);

		entity.HasOne(p => p.Type)
				.WithMany()
				.HasForeignKey(p => p.TypeId)
				.OnDelete(DeleteBehavior.Cascade);
	}
}
