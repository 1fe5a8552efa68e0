/*
 * Entity linking a location type to an attribute. It inherits shared columns and configuration
 * from EavAssociation and adds the LocationTypeId foreign key and LocationType navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

[EntityTypeConfigurationType(typeof(EavAssociation.Configuration))]
public class LocationTypeAttribute : EavAssociation<LocationAttribute>
{
    #region Properties
    [Sortable]
    public long? LocationTypeId { get; set; }
    public LocationType? LocationType { get; set; }
    #endregion
}
