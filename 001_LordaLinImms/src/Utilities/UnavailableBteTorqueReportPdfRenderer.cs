/*
 * Reports PDF rendering as unavailable and always returns a null result.
 */
namespace LordaLin.Imms.Utilities;

public sealed class UnavailableBteTorqueReportPdfRenderer : IBteTorqueReportPdfRenderer
{
    public bool IsAvailable => false;

    public Task<byte[]?> RenderAsync(BteTorqueReport report, CancellationToken ct = default) =>
        Task.FromResult<byte[]?>(null);
}
