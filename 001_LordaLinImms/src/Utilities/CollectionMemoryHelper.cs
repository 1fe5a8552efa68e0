/*
 * Extension helpers for enumerables: ProcessInBatchesAsync feeds fixed-size chunks to an async
 * callback one after another, GroupToLists buckets projected values by key, and Slice copies a
 * skip/take window into a new list. Arrays and IReadOnlyList sources are sliced by index, while
 * other sources are walked with a single enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities
{
    public static class CollectionMemoryHelper
    {
        /// <summary>
        /// Hands batches of up to batchSize items to the processor in order, e.g. 25 items with
        /// size 10 gives batches of 10, 10 and 5. With throwOnError false, a batch whose processor
        /// fails is logged and skipped, and the next batch still runs; cancellation always throws.
        /// </summary>
        public static async Task ProcessInBatchesAsync<T>(
            this IEnumerable<T> source,
            int batchSize,
            Func<IReadOnlyList<T>, Task> batchProcessor,
            bool continueOnCapturedContext = false,
            bool throwOnError = true)
        {
            ArgumentNullException.ThrowIfNull(source);
            ArgumentNullException.ThrowIfNull(batchProcessor);
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(batchSize);

            // One list instance is reused for every batch and cleared after each processor call
            // completes, so a processor must not keep the reference past its returned task.
            var batch = new List<T>(batchSize);

            foreach (var item in source)
            {
                batch.Add(item);

                if (batch.Count == batchSize)
                {
                    // Each batch is awaited before more items are read, so batches never run
                    // concurrently and the source is consumed lazily.
                    await ProcessBatchAsync(batch).ConfigureAwait(continueOnCapturedContext);
                    batch.Clear();
                }
            }

            // Sends the remaining items. An empty source, or one whose count is an exact multiple
            // of batchSize, never calls the processor with an empty list.
            if (batch.Count > 0)
            {
                await ProcessBatchAsync(batch).ConfigureAwait(continueOnCapturedContext);
            }

            async Task ProcessBatchAsync(IReadOnlyList<T> items)
            {
                try
                {
                    await batchProcessor(items).ConfigureAwait(continueOnCapturedContext);
                }
                catch (Exception ex) when (!throwOnError && ex is not OperationCanceledException)
                {
                    Diagnostics.Logging.GetLogger(typeof(CollectionMemoryHelper))
                        .LogWarning(ex, "Skipped a batch of {Count} items that failed", items.Count);
                }
            }
        }

        // Converts an IEnumerable<TSource> into a dictionary where each key maps to a list of values.
        public static Dictionary<TKey, List<TValue>> GroupToLists<TSource, TKey, TValue>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            Func<TSource, TValue> valueSelector)
            where TKey : notnull
        {
            ArgumentNullException.ThrowIfNull(source);
            ArgumentNullException.ThrowIfNull(keySelector);
            ArgumentNullException.ThrowIfNull(valueSelector);

            var map = new Dictionary<TKey, List<TValue>>();

            foreach (var item in source)
            {
                var key = keySelector(item);
                var value = valueSelector(item);

                if (!map.TryGetValue(key, out var values))
                {
                    values = new List<TValue>();
                    map[key] = values;
                }

                // Values keep source order within each key. For example, (a,1), (b,2), (a,3) gives
                // a: [1, 3] and b: [2].
                values.Add(value);
            }

            return map;
        }

        public static List<T> Slice<T>(this IEnumerable<T> source, Int32 skip, Int32 take)
        {
            ArgumentNullException.ThrowIfNull(source);

            ArgumentOutOfRangeException.ThrowIfNegative(skip);
            ArgumentOutOfRangeException.ThrowIfNegative(take);

            // Returns early without enumerating the source at all.
            if (take == 0)
            {
                return [];
            }

            if (source is T[] array)
            {
                // Clamping keeps indexes inside the array. With length 5, skip 3 and take 10,
                // start is 3 and count is min(10, 2) = 2, giving elements 3 and 4. With skip 7,
                // count is 0.
                var start = Math.Min(skip, array.Length);
                var count = Math.Min(take, Math.Max(0, array.Length - start));

                if (count == 0)
                {
                    return [];
                }

                var slicedList = new List<T>(count);
                for (int i = start, end = start + count; i < end; i++)
                {
                    slicedList.Add(array[i]);
                }

                return slicedList;
            }

            if (source is IReadOnlyList<T> list)
            {
                // The Max(0, …) keeps count non-negative when skip is beyond Count, so the list
                // capacity is never negative.
                var count = Math.Min(take, Math.Max(0, list.Count - skip));
                var slicedList = new List<T>(count);

                // When skip is past the end, end equals skip and the loop adds nothing.
                for (int i = skip, end = skip + count; i < end; i++)
                {
                    slicedList.Add(list[i]);
                }

                return slicedList;
            }

            {
                var slicedList = new List<T>();

                using var enumerator = source.GetEnumerator();
                // Advances past up to skip items and stops early if the source runs out. The take
                // loop then sees no more items.
                for (var i = 0; i < skip && enumerator.MoveNext(); i++)
                { }

                for (var i = 0; i < take && enumerator.MoveNext(); i++)
                {
                    slicedList.Add(enumerator.Current);
                }

                return slicedList;
            }
        }
    }
}
