/*
 * Owned value holding height, length, width and a unit, stored with whichever entity owns it. The
 * static Configure takes the owned-navigation builder from the owner's mapping and stores Units by
 * name.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Data.Entities;

[Owned]
public class Dimensions : DataComponent
{
	#region Properties

	/// <summary>
	/// Required and mapped through _isDefined, which starts true, so a newly created Dimensions
	/// counts as defined until Defined is set to false.
	/// </summary>
	[DataComponentDefined]
	[Required]
	[BackingField(nameof(_isDefined))]
	public bool Defined
	{
		get => _isDefined;
		set => SetProperty(ref _isDefined, value);
	}
	public float? Height
	{
		get => _height;
		set => SetProperty(ref _height, value);
	}
	public float? Length
	{
		get => _length;
		set => SetProperty(ref _length, value);
	}
	public MeasureUnit? Units
	{
		get => _units;
		set => SetProperty(ref _units, value);
	}
	public float? Width
	{
		get => _width;
		set => SetProperty(ref _width, value);
	}
	#endregion Properties

	/// <summary>
	/// Generic over the owner so any entity owning Dimensions can reuse the same unit mapping.
	/// </summary>
	public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, Dimensions> entity) where TEntity : class
	{
		// Units
		entity
			.Property(p => p.Units)
			.HasConversion<string>()
			;
	}

	private bool _isDefined = true;
	private float? _height;
	private float? _length;
	private MeasureUnit? _units;
	private float? _width;
}
