/*
 * Renders a torque report to PDF bytes; IsAvailable tells callers whether rendering can be used.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    public interface IBteTorqueReportPdfRenderer
    {
        bool IsAvailable { get; }

        Task<byte[]> RenderAsync(BteTorqueReport report, CancellationToken ct = default);
    }
}
