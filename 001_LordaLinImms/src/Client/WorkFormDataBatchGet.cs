/*
 * Mobile action that carries several work form data configs in one request.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class WorkFormDataBatchGet:MobileAction<WorkFormDataConfig_MDTO>
	{
		/// <summary>
		/// Each element names a data id and its type.
		/// </summary>
		[JsonPropertyName("elements")]
		public ICollection<WorkFormDataConfig_MDTO> Elements { get; set; }
	}
}
