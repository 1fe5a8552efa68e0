/*
 * Records, per pair of device types, whether a link type may connect to a main type, with separate
 * from and to flags. Deleting either type deletes the row, and the unique index allows each main
 * and link pair only once.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Data.Entities;

public class DeviceTypeAllowedConnection : EntityWithId, IEntityTypeConfiguration<DeviceTypeAllowedConnection>
{
	#region Properties

	public bool AllowedFrom
	{
		get => _allowedFrom;
		set => SetProperty(ref _allowedFrom, value);
	}
	public bool AllowedTo
	{
		get => _allowedTo;
		set => SetProperty(ref _allowedTo, value);
	}
	/// <summary>
	/// Mapped with WithMany() and no inverse, so DeviceType has no collection listing the rows
	/// where it is the link side.
	/// </summary>
	public long? LinkTypeId { get; set; }
	public DeviceType? LinkType
	{
		get => _linkType;
		set => SetProperty(ref _linkType, value);
	}

	public long? MainTypeId { get; set; }
	public DeviceType? MainType
	{
		get => _mainType;
		set => SetProperty(ref _mainType, value);
	}

	#endregion

	#region Methods

	public void Configure(EntityTypeBuilder<DeviceTypeAllowedConnection> entity)
	{
		Configure<DeviceTypeAllowedConnection>(entity);

		entity
			.HasOne(p => p.LinkType)
			.WithMany()
			.HasForeignKey(p => p.LinkTypeId)
			.OnDelete(DeleteBehavior.Cascade)
			;
		entity
			.HasOne(p => p.MainType)
			.WithMany(p => p.AllowedConnections)
			.HasForeignKey(p => p.MainTypeId)
			.OnDelete(DeleteBehavior.Cascade)
			;
		// The single-column index supports lookups by main type. The composite index rejects a
		// second row for the same main and link pair.
		entity.HasIndex(p => p.MainTypeId);
		entity.HasIndex(p => new { p.MainTypeId, p.LinkTypeId }).IsUnique();
	}

	#endregion

	private bool _allowedFrom;
	private bool _allowedTo;
	private DeviceType? _linkType;
	private DeviceType? _mainType;
}
