/*
 * Extends DeploymentUpdate with device-specific links to an issue, a history entry, and the assets
 * installed and removed. Each of the four links uses SetNull, so deleting the target keeps the
 * update and clears its key. StateUpdate narrows the base record to the device kind.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Data.Entities;

public class DeviceUpdate : DeploymentUpdate,
	IEntityTypeConfiguration<DeviceUpdate>
{
	#region Properties

	public long? DeviceIssueId { get; set; }
	public DeviceIssue? DeviceIssue
	{
		get => _deviceIssue;
		set => SetProperty(ref _deviceIssue, value);
	}
	/// <summary>
	/// The column name is set explicitly, so the database column is DeviceUpdate_HistoryId rather
	/// than the name convention would give HistoryId.
	/// </summary>
	[Column("DeviceUpdate_HistoryId")]
	public long? HistoryId { get; set; }
	public DeviceHistory? History
	{
		get => _history;
		set => SetProperty(ref _history, value);
	}
	public long? InstalledAssetId { get; set; }
	public Asset? InstalledAsset
	{
		get => _installedAsset;
		set => SetProperty(ref _installedAsset, value);
	}
	public long? UninstalledAssetId { get; set; }
	public Asset? UninstalledAsset
	{
		get => _uninstalledAsset;
		set => SetProperty(ref _uninstalledAsset, value);
	}

	/// <summary>
	/// Hides the base property. The getter uses as, so if the base holds a state update record of
	/// another type this returns null even though the base value is not null. The setter writes
	/// straight through to the base.
	/// </summary>
	public new DeviceStateUpdateRecord? StateUpdate
	{
		get => base.StateUpdate as DeviceStateUpdateRecord;
		set => base.StateUpdate = value;
	}

	#endregion

	#region Interface IEntityTypeConfiguration

	public void Configure(EntityTypeBuilder<DeviceUpdate> entity)
	{
		Configure<DeviceUpdate>(entity);

		entity
			.HasOne(p => p.DeviceIssue)
			.WithMany(p => p.DeviceUpdates)
			.HasForeignKey(p => p.DeviceIssueId)
			.OnDelete(DeleteBehavior.SetNull)
			;
		entity
			.HasOne(p => p.History)
			.WithMany()
			.HasForeignKey(p => p.HistoryId)
			.OnDelete(DeleteBehavior.SetNull)
			;
		// InstalledAsset and UninstalledAsset both point at Asset with separate keys and no
		// inverse collections. One update can therefore record the asset going in and the one
		// coming out.
		entity
			.HasOne(p => p.InstalledAsset)
			.WithMany()
			.HasForeignKey(p => p.InstalledAssetId)
			.OnDelete(DeleteBehavior.SetNull)
			;
		entity
			.HasOne(p => p.UninstalledAsset)
			.WithMany()
			.HasForeignKey(p => p.UninstalledAssetId)
			.OnDelete(DeleteBehavior.SetNull)
			;
	}

	#endregion

	private DeviceIssue? _deviceIssue;
	private DeviceHistory? _history;
	private Asset? _installedAsset;
	private Asset? _uninstalledAsset;
}
