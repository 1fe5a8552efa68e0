/*
 * Carries the filter criteria for a paged query over SR updates. It adds id lists, category names,
 * date bounds and two flags to the paging fields inherited from PublishPaging_PIDTO, and each
 * property maps to the camelCase JSON key in its attribute.
 */
#nullable disable

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class SRUpdateFieldFilters_PIDTO : PublishPaging_PIDTO
	{
		[JsonPropertyName ("caseCategories")]
			public ICollection<string> CaseCategories { get; set; }
		[JsonPropertyName ("caseIds")]
			public ICollection<long> CaseIds { get; set; }
		[JsonPropertyName ("contractIds")]
			public ICollection<long> ContractIds { get; set; }
		/// <summary>
		/// Date bounds are nullable long values rather than DateTime, so null means no bound was
		/// set, while the two bool flags read as false when their keys are missing.
		/// </summary>
		[JsonPropertyName ("endDateAfter")]
			public System.Nullable<long> EndDateAfter { get; set; }
		[JsonPropertyName ("endDateBefore")]
			public System.Nullable<long> EndDateBefore { get; set; }
		[JsonPropertyName ("ignoreBackdating")]
			public bool IgnoreBackdating { get; set; }
		[JsonPropertyName ("startDateAfter")]
			public System.Nullable<long> StartDateAfter { get; set; }
		[JsonPropertyName ("startDateBefore")]
			public System.Nullable<long> StartDateBefore { get; set; }
		[JsonPropertyName ("targetStatusIds")]
			public ICollection<long> TargetStatusIds { get; set; }
		[JsonPropertyName ("transitionsOnly")]
			public bool TransitionsOnly { get; set; }
		[JsonPropertyName ("updateIds")]
			public ICollection<long> UpdateIds { get; set; }
	}
}
