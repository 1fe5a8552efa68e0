using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.Utilities
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Lazy depth-first walk of the visual tree, yielding a match before its own descendants; a
        /// null parent yields nothing.
        /// </summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject parent, bool recursive = true)
        {
            if (parent == null)
            {
                yield break;
            }

            // The child count is read again on every pass, so the walk sees any change to the tree
            // while it is being enumerated.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i); //We use VisualTreeHelper, because we're really looking for the rendered tree, and not the logical tree (like ContentProperty)

                if(child is T found)
                {
                    yield return found;
                }

                // Matches are also descended into, so nested elements of type T are returned as
                // well.
                if (recursive)
                {
                    foreach (var descendent in child.ChildrenOfType<T>(recursive))
                    {
                        yield return descendent;
                    }
                }
            }
        }

        /// <summary>
        /// Performs a breadth-first search of the <see cref="LogicalTreeHelper"/> on the specified
        /// root to find all children that are of type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The type of items to return from the children of the root</typeparam>
        /// <param name="root">The dependency object to travers for matches.</param>
        /// <returns>A collection of items contained within the children of the root</returns>
        public static IEnumerable<T> LogicalChildrenOfType<T>(this DependencyObject root)
            where T : DependencyObject
        {
            if (root is null)
            {
                throw new ArgumentNullException(nameof(root));
            }

            // The root itself is never yielded, only its descendants.
            var remainingItems = new Queue<DependencyObject>(new[] { root });

            while (remainingItems.Any())
            {
                var children = LogicalTreeHelper
                    .GetChildren(remainingItems.Dequeue())
                    .OfType<DependencyObject>();

                // Non-DependencyObject logical children such as strings are filtered out above and
                // never walked.
                foreach (var child in children)
                {
                    if (child is T childAsType)
                    {
                        yield return childAsType;
                    }

                    // Every child is queued whether or not it matched, so matches nested inside
                    // other matches are still found.
                    remainingItems.Enqueue(child);
                }
            }
        }
    }
}
