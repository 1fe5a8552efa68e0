/*
 * Links a PM rule to a device type, optionally with a work form from the base class. Deleting the
 * rule or the device type deletes the link.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PMRuleDeviceType : PMRuleWorkFormAssociation, IEntityTypeConfiguration<PMRuleDeviceType>
{
	public long? DeviceTypeId { get; set; }

	private DeviceType deviceType;
	public DeviceType DeviceType	{ get { return deviceType;  } set { SetProperty(ref deviceType, value);  } }

	public void Configure(EntityTypeBuilder<PMRuleDeviceType> entity)
	{
		Configure<PMRuleDeviceType>(entity);
		entity.HasOne(p => p.Rule).WithMany(p => p.DeviceTypes).HasForeignKey(p => p.RuleId).OnDelete(DeleteBehavior.Cascade);
		entity.HasOne(p => p.DeviceType).WithMany(p => p.PmRuleDeviceTypes).HasForeignKey(p => p.DeviceTypeId).OnDelete(DeleteBehavior.Cascade);
		// The unique pair leaves out RuleId, so two rules cannot share one device type and work
		// form.
		entity.HasIndex(p => new { p.DeviceTypeId, p.WorkFormId }).IsUnique(true);
	}
}
