/*
 * Adds optional Contract and Device links to deleted tasks. Configure cascades both, so deleting
 * the contract or device removes these records.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public abstract class DeletedImmsTask : DeletedTask
{
	private Contract contract;
	private Device device;

	public long? ContractId { get; set; }

	public Contract Contract
	{
		get => contract;
		set => SetProperty(ref contract, value);
	}

	public long? DeviceId { get; set; }

	public Device Device
	{
		get => device;
		set => SetProperty(ref device, value);
	}

	protected void Configure<T>(EntityTypeBuilder<T> entity)
		where T : DeletedImmsTask
	{
		// This call binds to DeletedEntity's generic Configure<T>. A builder of T does not convert
		// to the EntityTypeBuilder<DeletedTask> that DeletedTask's own Configure takes.
		base.Configure(entity);

		entity.HasOne(p => p.Contract)
			.WithMany()
			.HasForeignKey(p => p.ContractId)
			.OnDelete(DeleteBehavior.Cascade);

		entity.HasOne(p => p.Device)
			.WithMany()
			.HasForeignKey(p => p.DeviceId)
			.OnDelete(DeleteBehavior.Cascade);
	}
}
