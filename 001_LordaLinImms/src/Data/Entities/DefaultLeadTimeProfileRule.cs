/*
 * Maps one rule of a lead-time profile: a number of days, an optional LeadTimeType, and the device
 * states it runs from and to, narrowed by device-type link rows. Configure adds three cascading
 * links, so deleting the profile or either referenced DeviceState deletes the rule. That deletion
 * in turn cascades to its DefaultLeadTimeProfileRuleDeviceType rows.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class DefaultLeadTimeProfileRule : EntityWithId, IEntityTypeConfiguration<DefaultLeadTimeProfileRule>
{
	private ICollection<DefaultLeadTimeProfileRuleDeviceType> deviceTypes;
	private DeviceState fromState;
	private int leadTimeDays;
	private DefaultLeadTimeProfile leadTimeProfile;
	private DeviceState toState;
	private LeadTimeType? type;

	[InverseProperty(nameof(DefaultLeadTimeProfileRuleDeviceType.LeadTimeProfileRule))]
	public ICollection<DefaultLeadTimeProfileRuleDeviceType> DeviceTypes
	{
		get => deviceTypes;
		set => SetProperty(ref deviceTypes, value);
	}

	public long? FromStateId { get; set; }

	public DeviceState FromState
	{
		get => fromState;
		set => SetProperty(ref fromState, value);
	}

	public int LeadTimeDays
	{
		get => leadTimeDays;
		set => SetProperty(ref leadTimeDays, value);
	}

	public long? LeadTimeProfileId { get; set; }

	public DefaultLeadTimeProfile LeadTimeProfile
	{
		get => leadTimeProfile;
		set => SetProperty(ref leadTimeProfile, value);
	}

	public long? ToStateId { get; set; }

	public DeviceState ToState
	{
		get => toState;
		set => SetProperty(ref toState, value);
	}

	public LeadTimeType? Type
	{
		get => type;
		set => SetProperty(ref type, value);
	}

	public void Configure(EntityTypeBuilder<DefaultLeadTimeProfileRule> entity)
	{
		Configure<DefaultLeadTimeProfileRule>(entity);

		// FromState and ToState both point at DeviceState with no inverse collection, so
		// DeviceState exposes no list of rules.
		entity.HasOne(p => p.FromState)
			.WithMany()
			.HasForeignKey(p => p.FromStateId)
			.OnDelete(DeleteBehavior.Cascade);

		entity.HasOne(p => p.LeadTimeProfile)
			.WithMany(p => p.Rules)
			.HasForeignKey(p => p.LeadTimeProfileId)
			.OnDelete(DeleteBehavior.Cascade);

		entity.HasOne(p => p.ToState)
			.WithMany()
			.HasForeignKey(p => p.ToStateId)
			.OnDelete(DeleteBehavior.Cascade);

		// Stores Type as the enum member name in a text column rather than as its number; a null
		// Type stays null.
		entity.Property(p => p.Type)
			.HasConversion<string>();
	}
}
