/*
 * Maps the link between a lead-time profile rule and a device type, one row per pair. Both foreign
 * keys are required and cascading, so the row goes when either side is deleted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

public class DefaultLeadTimeProfileRuleDeviceType : EntityWithId,
	IEntityTypeConfiguration<DefaultLeadTimeProfileRuleDeviceType>
{
	private DeviceType deviceType;
	private DefaultLeadTimeProfileRule lpRule;

	[Required] public long DeviceTypeId { get; set; }

	public DeviceType DeviceType
	{
		get => deviceType;
		set => SetProperty(ref deviceType, value);
	}

	[Required] public long LeadTimeProfileRuleId { get; set; }

	/// <summary>
	/// The field name lpRule does not follow EF's backing-field naming conventions, so this
	/// attribute is what lets EF find it.
	/// </summary>
	[BackingField(nameof(lpRule))]
	public DefaultLeadTimeProfileRule LeadTimeProfileRule
	{
		get => lpRule;
		set => SetProperty(ref lpRule, value);
	}

	public void Configure(EntityTypeBuilder<DefaultLeadTimeProfileRuleDeviceType> entity)
	{
		Configure<DefaultLeadTimeProfileRuleDeviceType>(entity);

		entity.HasOne(p => p.DeviceType)
			.WithMany()
			.HasForeignKey(p => p.DeviceTypeId)
			.OnDelete(DeleteBehavior.Cascade);

		entity.HasOne(p => p.LeadTimeProfileRule)
			.WithMany(p => p.DeviceTypes)
			.HasForeignKey(p => p.LeadTimeProfileRuleId)
			.OnDelete(DeleteBehavior.Cascade);
	}
}
