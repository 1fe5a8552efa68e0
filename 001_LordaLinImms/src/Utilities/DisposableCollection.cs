using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Creates a disposable from a list of other disposables.
/// </summary>
public sealed class DisposableCollection(IEnumerable<IDisposable> disposables) : IDisposable
{
    /// <summary>
    /// The items are copied once into an array and wrapped without a second copy, so later changes
    /// to the source sequence are not seen.
    /// </summary>
    private readonly ImmutableArray<IDisposable> disposables = ImmutableCollectionsMarshal.AsImmutableArray(
        (disposables ?? throw new ArgumentNullException(nameof(disposables))).ToArray());

    /// <summary>
    /// Disposes all disposables held by this one.
    /// </summary>
    public void Dispose()
    {
        // Disposal runs in the given order; if one item throws, the items after it are not
        // disposed.
        foreach (var disposable in disposables)
        {
            disposable.Dispose();
        }
    }
}
