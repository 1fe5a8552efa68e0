using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;

namespace LordaLin.Imms.Actions.Search
{
    /// <summary>
    /// Retrieves the set of cases that match the given search criteria, including
    /// how the search string matched within the case.
    /// </summary>
    public partial class GetMatchingCasesAction : SearchAction, IDataAction<ICollection<CaseSearchListModel>>
    {
        #region Private Helpers

#if CASE_ICON_COPY // one-of-several copy: GetMatchingCasesAction.cs holds the positional CaseIconRecord, which deconstructs the same way
        /// <summary>
        /// Stores the ID, category, priority color and open status in a case record.
        /// </summary>
        private sealed partial record CaseIconRecord
        {
            /// <summary>
            /// Enables positional deconstruction, e.g. var (id, category, color, isOpen) = record;
            /// the out parameters are filled in this fixed order, so callers depend on it.
            /// </summary>
            public void Deconstruct(out long Id, out SRCategory Category, out int PriorityColor, out bool IsOpen)
            {
                // Each out parameter shares its name with a property, so this. is required to read
                // the property instead of assigning the parameter to itself.
                Id = this.Id;
                Category = this.Category;
                PriorityColor = this.PriorityColor;
                IsOpen = this.IsOpen;
            }
        }
#endif

        /// <summary>
        /// Holds match data from a direct search on the Case table, including
        /// the case or related entity IDs being searched.
        /// </summary>
        private sealed record DirectCaseMatch(
            long CaseId,
            double? Rank,
            string? NameMatch,
            string? NumberMatch,
            string? ExternalNumberMatch,
            string? NameSnippet,
            string? NumberSnippet,
            string? ExternalNumberSnippet) : ICaseMatch;

        /// <summary>
        /// Holds match data from devices directly linked to matching cases.
        /// </summary>
        private sealed record DeviceCaseMatch(
            long DeviceId,
            double? Rank,
            string? NameMatch,
            string? DisplayNameMatch,
            string? NameSnippet,
            string? DisplayNameSnippet
        );

        /// <summary>
        /// Holds matches on Case records that directly hold a given Device.
        /// </summary>
        private sealed record DeviceCaseResult(
            long CaseId,
            double? Rank,
            string? NameMatch,
            string? DisplayNameMatch,
            string? NameSnippet,
            string? DisplayNameSnippet
        ) : ICaseMatch;

        /// <summary>
        /// Holds the ID, rank, match text and snippet of any matches found in related tables.
        /// </summary>
        private sealed record RelatedCaseSeed(
            long RelatedId,
            double? Rank,
            string? Match,
            string? Snippet
        );

        /// <summary>
        /// Maps match data from a related table to a case ID.
        /// </summary>
        private sealed record RelatedCaseMatch(
            long CaseId,
            double? Rank,
            string? Match,
            string? Snippet
        ) : ICaseMatch;

#if ATTRIBUTE_CASE_MATCH_COPY // one-of-several copy: GetMatchingCasesAction.AttributeMatchAndRelation.cs holds the positional AttributeCaseMatch; this part's constructor repeats it
        /// <summary>
        /// Maps match data from case or device attributes to a case ID.
        /// </summary>
        private sealed partial record AttributeCaseMatch
        {
            /// <summary>
            /// A hand-written constructor in a partial record; the properties it assigns must be
            /// declared in the other part of this record.
            /// </summary>
            public AttributeCaseMatch(
                long CaseId,
                long AttributeId,
                double? Rank,
                string? Match,
                string? Snippet)
            {
                // Constructor parameters shadow the properties of the same name, so each
                // assignment needs this. to reach the property; without it the parameter would be
                // assigned to itself and the property would keep its default.
                this.CaseId = CaseId;
                this.AttributeId = AttributeId;
                // Rank stays nullable, so a match without a computed rank is stored as null rather
                // than as zero.
                this.Rank = Rank;
                this.Match = Match;
                this.Snippet = Snippet;
            }
        }
#endif

        #endregion // Private Helpers
    }
}
