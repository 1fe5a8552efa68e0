/*
 * A single-method factory that asynchronously produces a DataContext, taking an optional
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using LinqExpression = System.Linq.Expressions.Expression;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data
{
    public interface IDataContextFactory
    {
        Task<DataContext> NewDataContext(CancellationToken ct = default);
    } // IDataContextFactory
} // LordaLin.Imms.Data
