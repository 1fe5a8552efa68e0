/*
 * Provides query shapes and helpers for assets. Three include chains decide what related data an
 * asset query loads: a broad one for display, a narrower one for editing that adds purchase and
 * materialized path data, and one for custom field values. The other helpers work on values
 * already loaded. They pick ARGB colors for an asset's state and for the age of its confirmation,
 * build a display name, and decide whether a confirmation can still be reset.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using System.Drawing;
using System.Linq.Expressions;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Extensions;

using Color = System.Drawing.Color;

public static class AssetExtensions
{
    public static IQueryable<Asset> GetAssetDetails( this IQueryable<Asset> query )
    {
        return query.Include( it => it.Model.Manufacturer )
                    .Include( it => it.State.Logicals )
                    .Include( it => it.Model.Type )
                    .Include( it => it.Model.Type.Category )
                    .Include( it => it.Model.Type.Category.Machine )
                    .Include( it => it.ConditionCode )
                    .Include( it => it.Owner )
                    .Include( it => it.Contracts ).ThenInclude( it => it.Contract )
                    .Include( it => it.ConfirmBy )
                    .Include( it => it.Location )
                    .Include( it => it.AssignedTo )
                    .Include( it => it.Devices );
    }

    public static IQueryable<Asset> GetDetailsForUpdate( this IQueryable<Asset> query )
    {
        return query.Include( it => it.Model )
                    .Include( it => it.State )
                    .Include( it => it.ConditionCode )
                    .Include( it => it.Owner )
                    .Include( it => it.Contracts ).ThenInclude( it => it.Contract )
                    .Include( it => it.Location )
                    .Include( it => it.AssignedTo )
                    .Include( it => it.Purchase.PurchaseVendor )
                    .Include( it => it.Purchase.PurchasePrice )
                    .Include( it => it.MaterializedPath );
    }

    public static IQueryable<Asset> GetCustomFieldValues( this IQueryable<Asset> query )
    {
        return query.Include( it => it.ChoiceFields ).ThenInclude( it => it.Value )
                    .Include( it => it.DoubleFields )
                    .Include( it => it.FileFields ).ThenInclude( it => it.Value )
                    .Include( it => it.LongFields )
                    .Include( it => it.StringFields )
                    .Include( it => it.TimeFields );
    }

    /// <summary>
    /// A null state gives black; otherwise the state's own color is converted to ARGB.
    /// </summary>
    public static int GetStateArgbColor( this AssetState? state )
    {
        return state?.Color.ToArgbColor() ?? Color.Black.ToArgb();
    }

    /// <summary>
    /// The manufacturer is added only when the model has a name, and the tag takes priority over
    /// the serial number. For example, manufacturer Maker, model X1 and tag 42 give "Maker X1 Tag:
    /// 42". With no parts, the name is "unidentified asset".
    /// </summary>
    public static void SetAssetNameLocally( this AssetBase asset )
    {
        var assetParts = new List<string>();

        if( asset.Model?.Name != null )
        {
            if( asset.Model.Manufacturer?.Name != null )
            {
                assetParts.Add( asset.Model.Manufacturer.Name );
            }

            assetParts.Add( asset.Model.Name );
        }

        if( asset.Tag != null )
        {
            assetParts.Add( "Tag: " + asset.Tag );
        }
        else if( asset.SerialNum != null )
        {
            assetParts.Add( "Serial#: " + asset.SerialNum );
        }

        asset.Name = assetParts.Any() ? string.Join( " ", assetParts ) : "unidentified asset";
    }

    /// <summary>
    /// Rates confirmation age against local time: under 3 months is green, under 6 is yellow, under
    /// 12 is orange, and older or never confirmed is red. For example, a confirmation 4 months old
    /// fails the first check and passes the second, so it is yellow.
    /// </summary>
    public static int GetConfirmArgbColor( this DateTime? assetConfirmed )
    {
        if( !assetConfirmed.HasValue )
        {
            return Color.Red.ToArgb();
        }

        var confirmed = assetConfirmed.Value;
        if( confirmed > DateTime.Now.AddMonths( -3 ) )
        {
            return Color.Green.ToArgb();
        }

        if( confirmed > DateTime.Now.AddMonths( -6 ) )
        {
            return Color.Yellow.ToArgb();
        }

        return confirmed > DateTime.Now.AddMonths( -12 )
            ? Color.Orange.ToArgb()
            : Color.Red.ToArgb();
    }

    public static bool CanResetAssetConfirmation( this DateTime? assetConfirmed )
    {
        // True only for a confirmed date whose age is below the AssetConfirmResetDays span; an
        // asset that was never confirmed cannot be reset.
        return assetConfirmed.HasValue && DateTime.Now - assetConfirmed.Value < AppConstants.AssetConfirmResetDays;
    }
}
