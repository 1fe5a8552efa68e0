/*
 * Base for the deleted-record entities: each carries when and by whom it was deleted and a Uuid of
 * at most 36 characters. The generic Configure, called by subclasses, links DeletedBy to User with
 * SetNull. It also makes Uuid unique through an index.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

public abstract class DeletedEntity : DataEntity, IHasUUID
{
	private DateTime? deleted;
	private User deletedBy;
	private string uuid;

	public DateTime? Deleted
	{
		get => deleted;
		set => SetProperty(ref deleted, value);
	}

	public long? DeletedById { get; set; }

	public User DeletedBy
	{
		get => deletedBy;
		set => SetProperty(ref deletedBy, value);
	}

	[MaxLength(36)]
	public string Uuid
	{
		get => uuid;
		set => SetProperty(ref uuid, value);
	}

	protected void Configure<T>(EntityTypeBuilder<T> entity)
		where T : DeletedEntity
	{
		base.Configure(entity);

		entity.HasOne(p => p.DeletedBy)
			.WithMany()
			.HasForeignKey(p => p.DeletedById)
			.OnDelete(DeleteBehavior.SetNull);

		entity.HasIndex(p => p.Uuid)
			.IsUnique();
	}
}
