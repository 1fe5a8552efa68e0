/*
 * Request to list ImmsTask_DTO entities, narrowed by sets of device and SR ids, with a flag for
 * returning all ids.
 */
#nullable disable

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class TaskGetAllList : EntityGetListAction<ImmsTask_DTO>
	{
		[JsonPropertyName ("deviceIds")]
		public ISet<long> DeviceIds { get; set; }
		[JsonPropertyName ("returnAllIds")]
		public bool ReturnAllIds { get; set; }
		[JsonPropertyName ("srIds")]
		public ISet<long> SrIds { get; set; }
	}
}
