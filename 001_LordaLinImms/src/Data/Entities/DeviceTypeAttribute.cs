/*
 * Associates a DeviceAttribute with a DeviceType through the EavAssociation base. Both links
 * cascade, so deleting either the attribute or the type removes the association. A type can hold a
 * given attribute only once.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace LordaLin.Imms.Data.Entities;

public class DeviceTypeAttribute : EavAssociation<DeviceAttribute>, IEntityTypeConfiguration<DeviceTypeAttribute>
{
	#region Properties

	public long? DeviceTypeId { get; set; }
	public DeviceType? DeviceType
	{
		get => _deviceType;
		set => SetProperty(ref _deviceType, value);
	}

	#endregion

	#region Interface IEntityTypeConfiguration

	public void Configure(EntityTypeBuilder<DeviceTypeAttribute> entity)
	{
		Configure<DeviceTypeAttribute>(entity);

		entity
			.HasOne(p => p.Attribute)
			.WithMany()
			.HasForeignKey(p => p.AttributeId)
			.OnDelete(DeleteBehavior.Cascade)
			;
		entity
			.HasOne(p => p.DeviceType)
			.WithMany(p => p.Attributes)
			.HasForeignKey(p => p.DeviceTypeId)
			.OnDelete(DeleteBehavior.Cascade)
			;
		entity.HasIndex(p => new { p.DeviceTypeId, p.AttributeId }).IsUnique();
	}

	#endregion

	/// <summary>
	/// Builds the base model, then adds the attribute's condition choices, each converted to a
	/// choice-condition model. If Attribute or ConditionChoices is null, the lifted comparison null
	/// &gt; 0 is false, as is an empty list. In those cases ChoiceConditions keeps whatever the
	/// base set.
	/// </summary>
	public override CustomFieldTypeAttributeModel ToCustomFieldTypeAttributeModel(WorkFormSection? section = null, bool isEditable = true)
	{
		var result = base.ToCustomFieldTypeAttributeModel(section, isEditable);
		if (Attribute?.ConditionChoices?.Count > 0)
			result.ChoiceConditions = Attribute.ConditionChoices.Select(it => it.ToCustomFieldChoiceConditionModel()).ToArray();
		return result;
	}

	private DeviceType? _deviceType;
}
