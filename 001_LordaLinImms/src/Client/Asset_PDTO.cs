/*
 * Carries a reduced view of an asset. Dates, serial number and tag are plain values, while
 * location, manufacturer, model and state are held as small projection objects rather than full
 * data objects.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Hierarchical Projection DTO
    /// </summary>
    public class Asset_PDTO : Hierarchical_PDTO
    {
		public Asset_PDTO() { }
		
		/// <summary>
		/// Contracts appear only as their long ids, so a reader needing contract details must fetch
		/// them separately.
		/// </summary>
		[JsonPropertyName("contractIds")]
		public ICollection<long> ContractIds  { get; set; }
		
		[JsonPropertyName("created")]
		public DateTime? Created  { get; set; }
		
		[JsonPropertyName("location")]
		public Location_PDTO Location  { get; set; }
		
		/// <summary>
		/// Manufacturer and its model share the generic projection type, so both expose only what
		/// Generic_PDTO holds.
		/// </summary>
		[JsonPropertyName("manufacturer")]
		public Generic_PDTO Manufacturer  { get; set; }
		
		[JsonPropertyName("manufacturerModel")]
		public Generic_PDTO ManufacturerModel  { get; set; }
		
		[JsonPropertyName("serialNum")]
		public string SerialNum  { get; set; }
		
		[JsonPropertyName("state")]
		public EntityState_PDTO State  { get; set; }
		
		[JsonPropertyName("tag")]
		public string Tag  { get; set; }
		
		[JsonPropertyName("updated")]
		public DateTime? Updated  { get; set; }
    }

}
