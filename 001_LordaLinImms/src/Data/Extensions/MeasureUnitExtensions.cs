/*
 * Sorts each measure unit into a broad measure category with one switch: counted items, length,
 * area, volume, mass, service or logical. It carries no conversion factors and only does this
 * grouping, so callers get a category label but no way here to convert between units that share
 * it.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Extensions;

/// <summary>
/// Callers use the extension form, for example MeasureUnit.Kilogram.MeasureCategory(), which yields
/// Mass without any lookup table, cache or shared state.
/// </summary>
public static class MeasureUnitExtensions
{
    /// <summary>
    /// Inside a method named MeasureCategory the bare name binds to this method rather than the
    /// enum, which is why each arm spells out Client.MeasureCategory to reach the enum type.
    /// </summary>
    public static MeasureCategory MeasureCategory(this MeasureUnit measureUnit)
    {
        // The grouping does not always follow physical dimension. Liquid units such as Pint,
        // Gallon and Liter sit with the cubic units under Volume. Time spans like Hour and Year
        // fall under Service together with licensing and support terms. Record is the only unit
        // mapped to Logical. Any value without an arm, such as an integer cast to MeasureUnit or a
        // member added to the enum later, throws ArgumentOutOfRangeException carrying that value,
        // so every new unit needs its own arm added here.
        return measureUnit switch
        {
            MeasureUnit.Unit => Client.MeasureCategory.Count,
            MeasureUnit.Piece => Client.MeasureCategory.Count,
            MeasureUnit.Set => Client.MeasureCategory.Count,
            MeasureUnit.Part => Client.MeasureCategory.Count,
            MeasureUnit.Cartridge => Client.MeasureCategory.Count,
            MeasureUnit.Assembly => Client.MeasureCategory.Count,
            MeasureUnit.Kit => Client.MeasureCategory.Count,
            MeasureUnit.Pack => Client.MeasureCategory.Count,
            MeasureUnit.Package => Client.MeasureCategory.Count,
            MeasureUnit.Lot => Client.MeasureCategory.Count,
            MeasureUnit.Each => Client.MeasureCategory.Count,
            MeasureUnit.Inch => Client.MeasureCategory.Length,
            MeasureUnit.Foot => Client.MeasureCategory.Length,
            MeasureUnit.Yard => Client.MeasureCategory.Length,
            MeasureUnit.Mile => Client.MeasureCategory.Length,
            MeasureUnit.Millimeter => Client.MeasureCategory.Length,
            MeasureUnit.Centimeter => Client.MeasureCategory.Length,
            MeasureUnit.Decimeter => Client.MeasureCategory.Length,
            MeasureUnit.Meter => Client.MeasureCategory.Length,
            MeasureUnit.Kilometer => Client.MeasureCategory.Length,
            MeasureUnit.SqInch => Client.MeasureCategory.Area,
            MeasureUnit.SqFoot => Client.MeasureCategory.Area,
            MeasureUnit.SqYard => Client.MeasureCategory.Area,
            MeasureUnit.SqMile => Client.MeasureCategory.Area,
            MeasureUnit.Acre => Client.MeasureCategory.Area,
            MeasureUnit.SqMillimeter => Client.MeasureCategory.Area,
            MeasureUnit.SqCentimeter => Client.MeasureCategory.Area,
            MeasureUnit.SqDecimeter => Client.MeasureCategory.Area,
            MeasureUnit.SqMeter => Client.MeasureCategory.Area,
            MeasureUnit.Hectare => Client.MeasureCategory.Area,
            MeasureUnit.SqKilometer => Client.MeasureCategory.Area,
            MeasureUnit.CubInch => Client.MeasureCategory.Volume,
            MeasureUnit.CubFoot => Client.MeasureCategory.Volume,
            MeasureUnit.CubYard => Client.MeasureCategory.Volume,
            MeasureUnit.CubMile => Client.MeasureCategory.Volume,
            MeasureUnit.FlOunce => Client.MeasureCategory.Volume,
            MeasureUnit.Pint => Client.MeasureCategory.Volume,
            MeasureUnit.Quart => Client.MeasureCategory.Volume,
            MeasureUnit.Gallon => Client.MeasureCategory.Volume,
            MeasureUnit.MilliLiter => Client.MeasureCategory.Volume,
            MeasureUnit.Liter => Client.MeasureCategory.Volume,
            MeasureUnit.CubMillimeter => Client.MeasureCategory.Volume,
            MeasureUnit.CubCentimeter => Client.MeasureCategory.Volume,
            MeasureUnit.CubDecimeter => Client.MeasureCategory.Volume,
            MeasureUnit.CubMeter => Client.MeasureCategory.Volume,
            MeasureUnit.CubKilometer => Client.MeasureCategory.Volume,
            MeasureUnit.Ounce => Client.MeasureCategory.Mass,
            MeasureUnit.Pound => Client.MeasureCategory.Mass,
            MeasureUnit.STon => Client.MeasureCategory.Mass,
            MeasureUnit.Milligram => Client.MeasureCategory.Mass,
            MeasureUnit.Gram => Client.MeasureCategory.Mass,
            MeasureUnit.Kilogram => Client.MeasureCategory.Mass,
            MeasureUnit.Tonne => Client.MeasureCategory.Mass,
            MeasureUnit.Year => Client.MeasureCategory.Service,
            MeasureUnit.Month => Client.MeasureCategory.Service,
            MeasureUnit.Week => Client.MeasureCategory.Service,
            MeasureUnit.Day => Client.MeasureCategory.Service,
            MeasureUnit.Hour => Client.MeasureCategory.Service,
            MeasureUnit.Minute => Client.MeasureCategory.Service,
            MeasureUnit.Time => Client.MeasureCategory.Service,
            MeasureUnit.License => Client.MeasureCategory.Service,
            MeasureUnit.User => Client.MeasureCategory.Service,
            MeasureUnit.Site => Client.MeasureCategory.Service,
            MeasureUnit.OnSite => Client.MeasureCategory.Service,
            MeasureUnit.Training => Client.MeasureCategory.Service,
            MeasureUnit.Support => Client.MeasureCategory.Service,
            MeasureUnit.Free => Client.MeasureCategory.Service,
            MeasureUnit.Upgrade => Client.MeasureCategory.Service,
            MeasureUnit.Installation => Client.MeasureCategory.Service,
            MeasureUnit.Maintenance => Client.MeasureCategory.Service,
            MeasureUnit.Limited => Client.MeasureCategory.Service,
            MeasureUnit.Unlimited => Client.MeasureCategory.Service,
            MeasureUnit.Copy => Client.MeasureCategory.Service,
            MeasureUnit.Bundle => Client.MeasureCategory.Service,
            MeasureUnit.Bulk => Client.MeasureCategory.Service,
            MeasureUnit.Protection => Client.MeasureCategory.Service,
            MeasureUnit.Oem => Client.MeasureCategory.Service,
            MeasureUnit.Lifetime => Client.MeasureCategory.Service,
            MeasureUnit.Agreement => Client.MeasureCategory.Service,
            MeasureUnit.Record => Client.MeasureCategory.Logical,
            _ => throw new ArgumentOutOfRangeException(nameof(measureUnit), measureUnit, null)
        };
    }
}
