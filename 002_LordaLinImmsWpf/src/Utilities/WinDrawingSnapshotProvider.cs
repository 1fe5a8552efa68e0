/*
 * Takes a PDF snapshot from the view of the first DrawingViewModel in the store whose view handle
 * implements ISnapshotHandler. The work runs synchronously, and if no such view exists the task's
 * result is null despite the null-forgiving operator.
 */
using System.Linq;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Renderers;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace LordaLin.Imms.Wpf.Utilities;

public class WinDrawingSnapshotProvider : IDrawingSnapshotProvider
{
    public Task<DrawingSnapshotArtifact> Snapshot(PdfExportConfiguration configuration, CancellationToken ct = default) => Task.FromResult(GetView()?.GetSnapshot(configuration)!);

    private static ISnapshotHandler? GetView()
    {
        return Imms.App.Services.GetRequiredService<IViewModelStore>()
            .OfType<DrawingViewModel>()
            .Cast<IViewModel>()
            .Select(it => it.Metadata.ViewHandle)
            .OfType<ISnapshotHandler>()
            .FirstOrDefault();
    }
}
