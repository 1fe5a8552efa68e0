/*
 * Holds static data results as two string-keyed maps, one of id sets and one of lists of model
 * objects; unlike the DTOs here, it has no ClassCode.
 */
#nullable disable

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class StaticDataResult
	{
		[JsonPropertyName ("allEntityIds")]
		public IDictionary<string, ISet<long>> AllEntityIds { get; set; }
		[JsonPropertyName ("entities")]
		public IDictionary<string, IList<IModelId>> Entities { get; set; }
	}
}
