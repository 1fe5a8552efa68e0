using System.Collections.Generic;

namespace LordaLin.Imms.Data.Queries
{
    /// <summary>
    /// Splits large identifier sets into batches so SQLite can safely process EF
    /// Core <c>IN</c> queries.
    /// </summary>
    internal static class SqliteParameterChunker
    {
        /// <summary>
        /// Represents the number of reserved parameter slots to allow for EF Core
        /// query translation.
        /// </summary>
        private const int EfGeneratedParameterHeadroom = 1;

        /// <summary>
        /// How many bound variables we expect a single source row to contribute
        /// once EF Core translates and joins the parent query.
        /// </summary>
        private const int ConservativeBudgetDivisor = 3;

        /// <summary>
        /// <c>ids.Chunk()</c>: <see cref="Chunk{T}(IEnumerable{T}, int)"/> with no reserved parameters.
        /// </summary>
        public static IEnumerable<HashSet<T>> Chunk<T>(this IEnumerable<T> values) => Chunk(values, 0);

        /// <summary>
        /// Splits an identifier collection into chunks that stay within SQLite's
        /// expression-tree depth limit.
        /// </summary>
        /// <typeparam name="T">The identifier type.</typeparam>
        /// <param name="values">Values to split.</param>
        /// <param name="reservedSqlParameters">
        /// SQL parameters already reserved by the surrounding query.
        /// </param>
        /// <remarks>
        /// SQLite limits a query's expression-tree depth to 1000 nodes by default.
        /// This is distinct from SQLITE_MAX_VARIABLE_NUMBER. Keep this chunk size
        /// below 1000, minus room for a sibling parameterized column in join/union
        /// queries.
        /// </remarks>
        /// <param name="parametersPerItem">SQL parameters each value takes in the query.</param>
        public static IEnumerable<HashSet<T>> Chunk<T>(
            IEnumerable<T> values,
            int reservedSqlParameters = 0,
            int parametersPerItem = 1)
        {
            // This check runs only when enumeration begins, because the method is an iterator.
            ArgumentNullException.ThrowIfNull(values);

            // Negative reservations are treated as zero. Example: with a chunk size of 999 and 10
            // reserved, 999 - 10 - 1 = 988.
            var maximumParametersPerQuery =
                AppConstants.SqliteInChunkSize -
                Math.Max(0, reservedSqlParameters) -
                EfGeneratedParameterHeadroom;

            // A third of the configured size leaves room for rows that add several variables.
            // Example: 999 / 3 = 333.
            var budgetAwareChunkSize =
                AppConstants.SqliteInChunkSize / ConservativeBudgetDivisor;

            // The smaller bound wins, and the result is at least 1, so chunking never gets a zero
            // size even when reservations exceed the limit.
            var pageSize = Math.Max(
                1,
                Math.Min(budgetAwareChunkSize, maximumParametersPerQuery / Math.Max(1, parametersPerItem)));

            foreach (var chunk in values.Chunk(pageSize))
            {
                // Duplicates within one chunk collapse, so a chunk can be smaller than pageSize.
                // Duplicates split across chunks are still repeated.
                yield return chunk.ToHashSet();
            }
        }
    }
}
