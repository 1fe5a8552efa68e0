/*
 * Stores one row per device, PowerDB asset and form key triple, all as strings. Each row also
 * holds creation and completion times and the creating user. For both the asset and the result it
 * keeps a delete-attempt time and a success flag. The mapping enforces the triple's uniqueness and
 * clears CreatedById when that user is deleted.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class PowerDBDeviceGuid : EntityWithId, IEntityTypeConfiguration<PowerDBDeviceGuid>
{
	private DateTime? assetDeleteAttempt;
	public DateTime? AssetDeleteAttempt	{ get { return assetDeleteAttempt;  } set { SetProperty(ref assetDeleteAttempt, value);  } }

	private bool assetDeletedSuccessfully;
	public bool AssetDeletedSuccessfully	{ get { return assetDeletedSuccessfully;  } set { SetProperty(ref assetDeletedSuccessfully, value);  } }

	private DateTime? completed;
	public DateTime? Completed	{ get { return completed;  } set { SetProperty(ref completed, value);  } }

	private DateTime? created;
	public DateTime? Created	{ get { return created;  } set { SetProperty(ref created, value);  } }

	public long? CreatedById { get; set; }

	private User createdBy;
	public User CreatedBy	{ get { return createdBy;  } set { SetProperty(ref createdBy, value);  } }

	private string deviceGuid;
	[Required]
	[MaxLength(36)]
	public string DeviceGuid	{ get { return deviceGuid;  } set { SetProperty(ref deviceGuid, value);  } }

	private string formGuid;
	[Required]
	[MaxLength(20)]
	public string FormGuid	{ get { return formGuid;  } set { SetProperty(ref formGuid, value);  } }

	private string powerDbAssetGuid;
	[Required]
	[MaxLength(20)]
	public string PowerDbAssetGuid	{ get { return powerDbAssetGuid;  } set { SetProperty(ref powerDbAssetGuid, value);  } }

	private string powerDbResultGuid;
	/// <summary>
	/// Unlike the other keys this one is optional, so a row may have no result key.
	/// </summary>
	[MaxLength(20)]
	public string PowerDbResultGuid	{ get { return powerDbResultGuid;  } set { SetProperty(ref powerDbResultGuid, value);  } }

	private DateTime? resultDeleteAttempt;
	public DateTime? ResultDeleteAttempt	{ get { return resultDeleteAttempt;  } set { SetProperty(ref resultDeleteAttempt, value);  } }

	private bool resultDeletedSuccessfully;
	public bool ResultDeletedSuccessfully	{ get { return resultDeletedSuccessfully;  } set { SetProperty(ref resultDeletedSuccessfully, value);  } }

	public void Configure(EntityTypeBuilder<PowerDBDeviceGuid> entity)
	{
		Configure<PowerDBDeviceGuid>(entity);
		entity.HasOne(p => p.CreatedBy).WithMany().HasForeignKey(p => p.CreatedById).OnDelete(DeleteBehavior.SetNull);
		// Uniqueness spans all three keys, so the same device may appear again with another asset
		// or form.
		entity.HasIndex(p => new { p.DeviceGuid, p.PowerDbAssetGuid, p.FormGuid }).IsUnique(true);
	}
}
