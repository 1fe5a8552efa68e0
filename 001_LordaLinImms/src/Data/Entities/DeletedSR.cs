/*
 * Maps a deleted SR record that carries its number and an optional contract link, implementing
 * INumbered and IHasContract. Configure runs the DeletedEntity mapping, then cascades contract
 * deletion to these rows.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeletedSR : DeletedEntity, INumbered, IHasContract, IEntityTypeConfiguration<DeletedSR>
{
	private Contract contract;
	private string number;

	public long? ContractId { get; set; }

	public Contract Contract
	{
		get => contract;
		set => SetProperty(ref contract, value);
	}

	public string Number
	{
		get => number;
		set => SetProperty(ref number, value);
	}

	public void Configure(EntityTypeBuilder<DeletedSR> entity)
	{
		Configure<DeletedSR>(entity);

		entity.HasOne(p => p.Contract)
			.WithMany()
			.HasForeignKey(p => p.ContractId)
			.OnDelete(DeleteBehavior.Cascade);
	}
}
