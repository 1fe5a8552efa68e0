/*
 * Holds one install or uninstall event as an owned value: a required date, an optional category
 * and comment, and optional SR and WT links. It is mapped inside its owner rather than as a
 * standalone entity, and owners call the static Configure on their OwnsOne builder.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

[Owned]
public class DeploymentData : DataComponent
{
	private DeploymentCategory? category;
	private string comment;
	private DateTime? date;
	private SR sr;
	private WT wt;

	public DeploymentCategory? Category
	{
		get => category;
		set => SetProperty(ref category, value);
	}

	[MaxLength(4096)]
	public string Comment
	{
		get => comment;
		set => SetProperty(ref comment, value);
	}

	/// <summary>
	/// Required makes the column non-nullable in the model despite the nullable CLR type.
	/// </summary>
	[Required] public DateTime? Date
	{
		get => date;
		set => SetProperty(ref date, value);
	}

	public long? SrId { get; set; }

	public SR Sr
	{
		get => sr;
		set => SetProperty(ref sr, value);
	}

	public long? WtId { get; set; }

	public WT Wt
	{
		get => wt;
		set => SetProperty(ref wt, value);
	}

	/// <summary>
	/// deleteBehavior applies to both the SR and WT links. It defaults to SetNull, and
	/// DeploymentHistory passes Cascade.
	/// </summary>
	public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, DeploymentData> entity,
		DeleteBehavior deleteBehavior = DeleteBehavior.SetNull)
		where TEntity : class
	{
		entity.Property(p => p.Category)
			.HasConversion<string>();

		entity.HasOne(p => p.Sr)
			.WithMany()
			.HasForeignKey(p => p.SrId)
			.OnDelete(deleteBehavior);

		entity.HasOne(p => p.Wt)
			.WithMany()
			.HasForeignKey(p => p.WtId)
			.OnDelete(deleteBehavior);
	}
}
