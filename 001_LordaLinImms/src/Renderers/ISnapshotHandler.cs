/*
 * Produces a drawing snapshot artifact from a PDF export configuration.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Renderers
{
    public interface ISnapshotHandler
    {
        DrawingSnapshotArtifact GetSnapshot(PdfExportConfiguration configuration);
    }
}
