/*
 * A PM task that records the form result, who saved and certified the form, when, and the rule it
 * came from. Its mapping stores the result enum as text and nulls the user and rule references
 * when those rows are deleted.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Data.Entities;

public class PMTask : ImmsTask, IEntityTypeConfiguration<PMTask>
{
	private DateTime? certificationDate;
	public DateTime? CertificationDate	{ get { return certificationDate;  } set { SetProperty(ref certificationDate, value);  } }

	public long? CertifiedById { get; set; }

	private User certifiedBy;
	public User CertifiedBy	{ get { return certifiedBy;  } set { SetProperty(ref certifiedBy, value);  } }

	private WorkFormResult? formResult;
	public WorkFormResult? FormResult	{ get { return formResult;  } set { SetProperty(ref formResult, value);  } }

	public long? FormSavedById { get; set; }

	private User formSavedBy;
	public User FormSavedBy	{ get { return formSavedBy;  } set { SetProperty(ref formSavedBy, value);  } }

	private DateTime? formSavedDate;
	public DateTime? FormSavedDate	{ get { return formSavedDate;  } set { SetProperty(ref formSavedDate, value);  } }

	public long? RuleId { get; set; }

	private PMRule rule;
	public PMRule Rule { get { return rule; } set { SetProperty(ref rule, value); } }

	public void Configure(EntityTypeBuilder<PMTask> entity)
	{
		Configure<PMTask>(entity);
		// Stored as the enum member name, so renaming a WorkFormResult member breaks existing
		// rows.
		entity.Property(p => p.FormResult).HasConversion<string>();
		entity.HasOne(p => p.CertifiedBy).WithMany().HasForeignKey(p => p.CertifiedById).OnDelete(DeleteBehavior.SetNull);
		entity.HasOne(p => p.FormSavedBy).WithMany().HasForeignKey(p => p.FormSavedById).OnDelete(DeleteBehavior.SetNull);
		entity.HasOne(p => p.Rule).WithMany(p => p.Tasks).HasForeignKey(p => p.RuleId).OnDelete(DeleteBehavior.SetNull);
		entity.HasIndex(p => new { p.FormId, p.FormSavedDate });
	}

	public override DateTime? CalculateDueDate()
	{
		// Falls back through three sources: the task's own DueDate, then the Due of the ticket
		// from GetWorkTicket, then Sr's DueDate. For example, with no DueDate and no ticket it
		// returns Sr's date, or null if Sr is null.
		return DueDate ?? this.GetWorkTicket()?.Due ?? Sr?.DueDate;
	}
}
