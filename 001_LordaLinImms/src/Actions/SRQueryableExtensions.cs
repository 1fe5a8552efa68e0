/*
 * Adds a last tiebreaker that orders an already sorted case list query by SR name, with the
 * ascending flag passed through to choose the direction.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.QueryModels;
using LordaLin.Imms.Utilities;
using System.Linq.Expressions;

namespace LordaLin.Imms.Actions;

public static class SRQueryableExtensions
{
    public static IOrderedQueryable<CaseListQueryModel> FinallyByName(this IOrderedQueryable<CaseListQueryModel> source,
        bool ascending = true)
    {
        return source.ThenBy(model => model.SrName, ascending);
    }
}
