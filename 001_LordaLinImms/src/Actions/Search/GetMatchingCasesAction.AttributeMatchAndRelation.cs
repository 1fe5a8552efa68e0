using System.Collections.Generic;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models.Search;

namespace LordaLin.Imms.Actions.Search
{
    public partial class GetMatchingCasesAction : SearchAction, IDataAction<ICollection<CaseSearchListModel>>
    {
        /// <summary>
        /// A case whose attribute value matched the search, with the attribute it came from,
        /// the match rank, the matched value and its snippet.
        /// </summary>
        private sealed record AttributeCaseMatch(long CaseId, long AttributeId, double? Rank, string Match, string Snippet);

        /// <summary>
        /// Links a case to the related record through which it was found.
        /// </summary>
        private sealed record CaseRelation(long CaseId, long RelatedId);
    }
}
