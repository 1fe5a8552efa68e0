/*
 * ActivityCategory holds a named, optionally typed category with billable, disabled and
 * without-SR/WT flags. It configures its own table mapping and builds a label for display.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace LordaLin.Imms.Data.Entities
{
public class ActivityCategory
	: EntityWithId, INamed, IDescribed, ICanBeDisabled, IEntityTypeConfiguration<ActivityCategory>
{
	public bool Billable {
		get => billable;
		set => SetProperty(ref billable, value);
	}
	bool billable;

	[MaxLength(8000)]
	public string Description {
		get => description;
		set => SetProperty(ref description, value);
	}
	string description;

	public bool Disabled {
		get => disabled;
		set => SetProperty(ref disabled, value);
	}
	bool disabled;

	public DateTime? LastModified {
		get => lastModified;
		set => SetProperty(ref lastModified, value);
	}
	DateTime? lastModified;

	public string Name {
		get => name;
		set => SetProperty(ref name, value);
	}
	string name;

	public ActivityCategoryType? Type {
		get => type;
		set => SetProperty(ref type, value);
	}
	ActivityCategoryType? type;

	public bool WithoutSRWT {
		get => withoutSRWT;
		set => SetProperty(ref withoutSRWT, value);
	}
	bool withoutSRWT;

	public void Configure(EntityTypeBuilder<ActivityCategory> entity)
	{
		Configure<ActivityCategory>(entity);

		// The nullable type is stored as text, and Name with Type gets a plain, non-unique index.
		entity.Property(p => p.Type)
			.HasConversion<string>();
		entity.HasIndex(p => new { p.Name, p.Type });
	}

/// <summary>
/// Builds "type - name", falling back to AppResources.Unknown for a missing type, for a type whose
/// text comes back null, or for a missing name. For example, no type and the name Repair give the
/// Unknown text followed by " - Repair".
/// </summary>
public string DisplayName()
{
var strType = Type?.GetEnumMemberAttributeValue() ?? AppResources.Unknown;
var displayName = new StringBuilder(strType);
displayName.Append(" - ");
displayName.Append(Name ?? AppResources.Unknown);

return displayName.ToString();
}
}
}
