/*
 * Maps a named lead-time profile that groups DefaultLeadTimeProfileRule rows, is referenced by
 * devices, and records who created and last updated it. Navigation setters go through SetProperty,
 * while the foreign-key ids are plain auto-properties. Configure runs the shared base mapping
 * first and then adds the two audit-user links.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

public class DefaultLeadTimeProfile : EntityWithId, IEntityTypeConfiguration<DefaultLeadTimeProfile>
{
	private DateTime? created;
	private User createdBy;
	private string description;
	private ICollection<Device> devices;
	private string name;
	private ICollection<DefaultLeadTimeProfileRule> rules;
	private DateTime? updated;
	private User updatedBy;

	public DateTime? Created
	{
		get => created;
		set => SetProperty(ref created, value);
	}

	public long? CreatedById { get; set; }

	public User CreatedBy
	{
		get => createdBy;
		set => SetProperty(ref createdBy, value);
	}

	[MaxLength(8000)]
	public string Description
	{
		get => description;
		set => SetProperty(ref description, value);
	}

	/// <summary>
	/// Pairs this collection with Device.LeadTimeProfile, so EF treats both ends as one
	/// relationship instead of adding a second foreign key.
	/// </summary>
	[InverseProperty(nameof(Device.LeadTimeProfile))]
	public ICollection<Device> Devices
	{
		get => devices;
		set => SetProperty(ref devices, value);
	}

	public string Name
	{
		get => name;
		set => SetProperty(ref name, value);
	}

	/// <summary>
	/// Pairs with the rule's LeadTimeProfile reference. The rule's own Configure declares the same
	/// link with a cascade delete, so removing a profile removes its rules.
	/// </summary>
	[InverseProperty(nameof(DefaultLeadTimeProfileRule.LeadTimeProfile))]
	public ICollection<DefaultLeadTimeProfileRule> Rules
	{
		get => rules;
		set => SetProperty(ref rules, value);
	}

	public DateTime? Updated
	{
		get => updated;
		set => SetProperty(ref updated, value);
	}

	public long? UpdatedById { get; set; }

	public User UpdatedBy
	{
		get => updatedBy;
		set => SetProperty(ref updatedBy, value);
	}

	public void Configure(EntityTypeBuilder<DefaultLeadTimeProfile> entity)
	{
		Configure<DefaultLeadTimeProfile>(entity);

		// SetNull keeps the profile when its creating or updating user is deleted. The nullable
		// long? ids are what allow the key to be cleared.
		entity.HasOne(p => p.CreatedBy)
			.WithMany()
			.HasForeignKey(p => p.CreatedById)
			.OnDelete(DeleteBehavior.SetNull);
		entity.HasOne(p => p.UpdatedBy)
			.WithMany()
			.HasForeignKey(p => p.UpdatedById)
			.OnDelete(DeleteBehavior.SetNull);
	}
}
