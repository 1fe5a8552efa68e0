/*
 * Names a user, through the Assignee base, who receives printouts for a contract, tagged with an
 * optional ImmsEntity value. Rows are deleted along with their contract.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class PrintoutRecipient : Assignee, IEntityTypeConfiguration<PrintoutRecipient>
{
	public long? ContractId { get; set; }

	private Contract contract;
	public Contract Contract	{ get { return contract;  } set { SetProperty(ref contract, value);  } }

	private ImmsEntity? entity;
	public ImmsEntity? Entity	{ get { return entity;  } set { SetProperty(ref entity, value);  } }

	public void Configure(EntityTypeBuilder<PrintoutRecipient> entity)
	{
		Configure<PrintoutRecipient>(entity);
		entity.Property(p => p.Entity).HasConversion<string>();
		entity.HasOne(p => p.Contract).WithMany(p => p.PrintoutRecipients).HasForeignKey(p => p.ContractId).OnDelete(DeleteBehavior.Cascade);
		// One row per contract, user and entity value; the same user may appear again with a
		// different entity.
		entity.HasIndex(p => new { p.ContractId, p.UserId, p.Entity }).IsUnique(true);
	}
}
