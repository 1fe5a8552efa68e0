/*
 * Maps one deployment record tying an asset to a device, with separate owned install and uninstall
 * data and a last-action date. Configure runs the base mapping, maps each DeploymentData through
 * its static Configure, and cascades deletion of the asset or device to the record.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

public class DeploymentHistory : EntityWithId,
	IEntityTypeConfiguration<DeploymentHistory>
{
	private Asset asset;
	private Device device;
	private DeploymentData installData;
	private DateTime? lastActionDate;
	private DeploymentData uninstallData;

	public long? AssetId { get; set; }

	public Asset Asset
	{
		get => asset;
		set => SetProperty(ref asset, value);
	}

	public long? DeviceId { get; set; }

	public Device Device
	{
		get => device;
		set => SetProperty(ref device, value);
	}

	public DeploymentData InstallData
	{
		get => installData;
		set => SetProperty(ref installData, value);
	}

	public DateTime? LastActionDate
	{
		get => lastActionDate;
		set => SetProperty(ref lastActionDate, value);
	}

	public DeploymentData UninstallData
	{
		get => uninstallData;
		set => SetProperty(ref uninstallData, value);
	}

	public void Configure(EntityTypeBuilder<DeploymentHistory> entity)
	{
		Configure<DeploymentHistory>(entity);

		// Each OwnsOne gets its own columns for the owned properties. Passing Cascade means
		// deleting an SR or WT referenced by either set cascades instead of nulling its id.
		DeploymentData.Configure(entity.OwnsOne(p => p.InstallData), DeleteBehavior.Cascade);
		DeploymentData.Configure(entity.OwnsOne(p => p.UninstallData), DeleteBehavior.Cascade);

		entity.HasOne(p => p.Asset)
			.WithMany()
			.HasForeignKey(p => p.AssetId)
			.OnDelete(DeleteBehavior.Cascade);

		entity.HasOne(p => p.Device)
			.WithMany()
			.HasForeignKey(p => p.DeviceId)
			.OnDelete(DeleteBehavior.Cascade);
	}
}
