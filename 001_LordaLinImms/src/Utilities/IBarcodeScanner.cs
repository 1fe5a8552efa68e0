using LordaLin.Imms.Views;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// Scan and Cancel can be called separately.
    /// </summary>
    public interface IBarcodeScanner
    {
        /// <summary>
        /// Resturns the String that represents the Barcode
        /// </summary>
        /// <returns>Barcode string</returns>
        Task<string> Scan(IViewPresenterOptions options = null, CancellationToken ct = default);

        /// <summary>
        /// Cancels an ongoing barcode scan. Calling this will cause the barcode scanner to display a cancelled callback on subscribed events.
        /// </summary>
        Task Cancel(CancellationToken ct = default);
    }
}
