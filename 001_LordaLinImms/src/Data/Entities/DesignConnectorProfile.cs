/*
 * Maps a named design connector profile that groups element rules and is referenced by drawing
 * sets. It also records which users created it and last updated it, and when. InverseProperty
 * attributes pair both collections with the matching navigations on the other side. Configure adds
 * the two audit user links and a unique Uuid index after the shared base setup.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DesignConnectorProfile : EntityWithId, INamed, IDescribed, IHasUUID, IEntityTypeConfiguration<DesignConnectorProfile>
{
	private DateTime? _created;
	private User? _createdBy;
	private string? _description;
	private bool _disabled;
	private ICollection<DrawingSet> _drawingSets;
	private ICollection<DesignConnectorElementRule>? _elementRules;
	private string? _name;
	private DateTime? _updated;
	private User? _updatedBy;
	private string? _uuid;

	public DateTime? Created
	{
		get { return this._created; }
		set { this.SetProperty(ref this._created, value); }
	}

	public long? CreatedById
	{
		get;
		set;
	}

	public User? CreatedBy
	{
		get { return this._createdBy; }
		set { this.SetProperty(ref this._createdBy, value); }
	}

	[MaxLength(8000)]
	public string? Description
	{
		get { return this._description; }
		set { this.SetProperty(ref this._description, value); }
	}

	public bool Disabled
	{
		get { return this._disabled; }
		set { this.SetProperty(ref this._disabled, value); }
	}

	/// <summary>
	/// Marks this collection as the other end of DrawingSet.DesignConnector, so EF Core treats both
	/// as one relationship instead of creating a second one.
	/// </summary>
	[InverseProperty(nameof(DrawingSet.DesignConnector))]
	public ICollection<DrawingSet> DrawingSets
	{
		get { return this._drawingSets; }
		set { this.SetProperty(ref this._drawingSets, value); }
	}

	[InverseProperty(nameof(DesignConnectorElementRule.Profile))]
	public ICollection<DesignConnectorElementRule>? ElementRules
	{
		get { return this._elementRules; }
		set { this.SetProperty(ref this._elementRules, value); }
	}

	public string? Name
	{
		get { return this._name; }
		set { this.SetProperty(ref this._name, value); }
	}

	public DateTime? Updated
	{
		get { return this._updated; }
		set { this.SetProperty(ref this._updated, value); }
	}

	public long? UpdatedById
	{
		get;
		set;
	}

	public User? UpdatedBy
	{
		get { return this._updatedBy; }
		set { this.SetProperty(ref this._updatedBy, value); }
	}

	[MaxLength(36)]
	public string? Uuid
	{
		get { return this._uuid; }
		set { this.SetProperty(ref this._uuid, value); }
	}

	public void Configure(EntityTypeBuilder<DesignConnectorProfile> entity)
	{
		Configure<DesignConnectorProfile>(entity);

		// Deleting a user keeps the profile and clears CreatedById, or UpdatedById for the next
		// link, instead.
		entity.HasOne(p => p.CreatedBy)
				.WithMany()
				.HasForeignKey(p => p.CreatedById)
				.OnDelete(DeleteBehavior.SetNull);

		entity.HasOne(p => p.UpdatedBy)
				.WithMany()
				.HasForeignKey(p => p.UpdatedById)
				.OnDelete(DeleteBehavior.SetNull);

		// Saving two profiles with the same Uuid fails. Here Uuid may be null, unlike on element
		// rules, where it is Required.
		entity.HasIndex(p => p.Uuid)
				.IsUnique();
	}
}
