/*
 * Defines a work calendar with a time zone id, weekend and holiday definitions, a daily working
 * window in minutes, and the contracts that use it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for WorkCalendar data sent to and received from the cloud web API.
	/// </summary>
	public class WorkCalendar_DTO:EntityWithId_DTO
	{
		[JsonPropertyName("contracts")]
		public ICollection<Contract_DTO> Contracts { get; set; }
		[JsonPropertyName("holidays")]
		public ICollection<Holiday_DTO> Holidays { get; set; }
		[JsonPropertyName("timeZoneId")]
		public string TimeZoneId { get; set; }
		[JsonPropertyName("weekend")]
		public string Weekend { get; set; }
		/// <summary>
		/// Non-nullable ints become 0 when the JSON omits them. A payload without the window
		/// therefore reads as start 0 and end 0.
		/// </summary>
		[JsonPropertyName("workMinutesEnd")]
		public int WorkMinutesEnd { get; set; }
		[JsonPropertyName("workMinutesStart")]
		public int WorkMinutesStart { get; set; }
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "dbf9bbe61956a543db296fb61ff9f496";
	}
}
