/*
 * Stores a named, titled disposal condition code with colour, precedence, compliance, a disabled
 * flag and created or updated audit fields. Configure stores Compliance by name. It clears the
 * creator and updater keys when the user is deleted and indexes Title for lookups. Name may repeat
 * only under different compliance values.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Data.Entities;

public class DisposalConditionCode : EntityWithId,
	INamed, IDescribed, ITitled, ICanBeDisabled, IHasPrecedence, IHasLastModified,
	IEntityTypeConfiguration<DisposalConditionCode>
{
	#region Properties

	// Color
	public int Color
	{
		get => _color;
		set => SetProperty(ref _color, value);
	}
	// Compliance
	public AssetConditionCompliance? Compliance
	{
		get => _compliance;
		set => SetProperty(ref _compliance, value);
	}
	public DateTime? Created
	{
		get => _created;
		set => SetProperty(ref _created, value);
	}
	public long? CreatedById { get; set; }
	public User? CreatedBy
	{
		get => _createdBy;
		set => SetProperty(ref _createdBy, value);
	}

	/// <summary>
	/// 1 &lt;&lt; 12 is 4096, the column's maximum length.
	/// </summary>
	[MaxLength(1 << 12)]
	public string? Description
	{
		get => _description;
		set => SetProperty(ref _description, value);
	}
	public bool Disabled
	{
		get => _disabled;
		set => SetProperty(ref _disabled, value);
	}
	public DateTime? LastModified
	{
		get => _lastModified;
		set => SetProperty(ref _lastModified, value);
	}
	public string? Name
	{
		get => _name;
		set => SetProperty(ref _name, value);
	}
	public int? Precedence
	{
		get => _precedence;
		set => SetProperty(ref _precedence, value);
	}
	public string? Title
	{
		get => _title;
		set => SetProperty(ref _title, value);
	}
	public DateTime? Updated
	{
		get => _updated;
		set => SetProperty(ref _updated, value);
	}
	public long? UpdatedById { get; set; }
	public User? UpdatedBy
	{
		get => _updatedBy;
		set => SetProperty(ref _updatedBy, value);
	}

	#endregion

	#region Interface IEntityTypeConfiguration

	public void Configure(EntityTypeBuilder<DisposalConditionCode> entity)
	{
		Configure<DisposalConditionCode>(entity);

		// Stored as the enum member name, and a null compliance stays null.
		entity
			.Property(p => p.Compliance)
			.HasConversion<string?>()
			;
		// CreatedBy and UpdatedBy both point at User with no inverse collection. SetNull keeps the
		// code when either user is deleted.
		entity
			.HasOne(p => p.CreatedBy)
			.WithMany()
			.HasForeignKey(p => p.CreatedById)
			.OnDelete(DeleteBehavior.SetNull)
			;
		entity
			.HasOne(p => p.UpdatedBy)
			.WithMany()
			.HasForeignKey(p => p.UpdatedById)
			.OnDelete(DeleteBehavior.SetNull)
			;
		entity.HasIndex(p => p.Title);
		// A name may appear once per compliance value. The same name under two different
		// compliance values is accepted, but a second row with the same name and the same
		// compliance fails at save.
		entity.HasIndex(p => new { p.Name, p.Compliance }).IsUnique();
	}

	#endregion

	private int _color;
	private AssetConditionCompliance? _compliance;
	private DateTime? _created;
	private User? _createdBy;
	private string? _description;
	private bool _disabled;
	private DateTime? _lastModified;
	private string? _name;
	private int? _precedence;
	private string? _title;
	private DateTime? _updated;
	private User? _updatedBy;
}
