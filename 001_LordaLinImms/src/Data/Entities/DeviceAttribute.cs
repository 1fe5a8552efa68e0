/*
 * Defines a custom attribute that devices can carry, with its global flag and its links to
 * condition choices, contracts, history files, location choices and location types. Configure
 * binds four of these collections to the Attribute navigation on the dependent side.
 * IsVisibleForContracts reads the contract links to decide whether the attribute shows for a given
 * set of contract ids.
 */
namespace LordaLin.Imms.Data.Entities;

using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

/// <summary>
/// EAV device attribute (key-value pair metadata that qualifies a particular device).
/// </summary>
public class DeviceAttribute : EavAttribute, IEntityTypeConfiguration<DeviceAttribute>
{
	/// <summary>
	/// BackingField makes Entity Framework read and write isGlobal directly instead of going
	/// through the setter.
	/// </summary>
	[BackingField(nameof(isGlobal))]
	public bool Global
	{
		get => this.isGlobal;
		set => this.SetProperty(ref this.isGlobal, value);
	}

	[InverseProperty(nameof(DeviceAttributeConditionChoice.Attribute))]
	public ICollection<DeviceAttributeConditionChoice> ConditionChoices
	{
		get => this.conditionChoices;
		set => this.SetProperty(ref this.conditionChoices, value);
	}

	[InverseProperty(nameof(DeviceAttributeContract.Attribute))]
	public ICollection<DeviceAttributeContract> Contracts
	{
		get => this.contracts;
		set => this.SetProperty(ref this.contracts, value);
	}

	public ICollection<DeviceHistoryFile> HistoryFiles
	{
		get => this.historyFiles;
		set => this.SetProperty(ref this.historyFiles, value);
	}

	[InverseProperty(nameof(DeviceAttributeLocationChoice.Attribute))]
	public ICollection<DeviceAttributeLocationChoice> LocationChoiceConditions
	{
		get => this.locationChoiceConditions;
		set => this.SetProperty(ref this.locationChoiceConditions, value);
	}

	[InverseProperty(nameof(DeviceAttributeLocationType.Attribute))]
	public ICollection<DeviceAttributeLocationType> LocationTypes
	{
		get => this.locationTypes;
		set => this.SetProperty(ref this.locationTypes, value);
	}

	private bool isGlobal;
	private ICollection<DeviceAttributeConditionChoice> conditionChoices;
	private ICollection<DeviceAttributeContract> contracts;
	private ICollection<DeviceHistoryFile> historyFiles;
	private ICollection<DeviceAttributeLocationChoice> locationChoiceConditions;
	private ICollection<DeviceAttributeLocationType> locationTypes;

	/// <inheritdoc />
	public void Configure(EntityTypeBuilder<DeviceAttribute> entity)
	{
		this.Configure<DeviceAttribute>(entity);

		// The cast narrows the dependent's Attribute navigation to DeviceAttribute so the
		// relationship binds to this type; Contracts is configured from the
		// DeviceAttributeContract side instead.
		entity
			.HasMany(p => p.ConditionChoices)
			.WithOne(p => (DeviceAttribute)p.Attribute);

		entity
			.HasMany(p => p.HistoryFiles)
			.WithOne(p => (DeviceAttribute)p.Attribute);

		entity
			.HasMany(p => p.LocationChoiceConditions)
			.WithOne(p => (DeviceAttribute)p.Attribute);

		entity
			.HasMany(p => p.LocationTypes)
			.WithOne(p => (DeviceAttribute)p.Attribute);
	}

	public bool IsVisibleForContracts(ICollection<long> contractIds)
	{
		ArgumentNullException.ThrowIfNull(contractIds);

		// Only links whose Contract is loaded and active count. Example: links to active contract
		// 3 and inactive contract 5 give {3}, so ids {5, 7} or an empty set hide the attribute and
		// {3, 9} show it; an attribute linked only to inactive contracts is visible to everyone.
		var attributeContracts = new HashSet<long>(this.Contracts.Where(it => it.Contract != null && it.Contract.IsActive).Select(it => it.Contract.Id));

		// If there are no associated contracts with the attribute, it is visible.
		// No contract for the device does not imply visibility.
		return attributeContracts.Count == 0 || attributeContracts.Overlaps(contractIds);
	}
}
