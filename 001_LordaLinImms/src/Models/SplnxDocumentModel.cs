/*
 * Reads a splnx file, opened as an OPC package, into one model. Metadata comes from the package
 * relationship of type MetadataRelUrl, and a parser chosen from that metadata then fills the
 * remaining parts. LoadAsync first decides whether the backing image may be loaded, judging by
 * drawing size and available memory; LoadThumbnailAsync extracts only the thumbnail. Failures
 * during loading are reported to ExceptionHandler and yield null; only a null stream in LoadAsync
 * or a token already cancelled on entry throws.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.SplnxLoader;

using SkiaSharp;

namespace LordaLin.Imms.Models;

public class SplnxDocumentModel {

  private const string Urn = "urn:LordaLin:RMEPx/StackingOrderPlanner";
  private const string MetadataRelUrl = Urn + "/PackageMetadata";

  public PackageMetadata Metadata { get; set; }
  public SKImage Image { get; set; }
  public bool IsImageMissing { get; set; }
  public bool CanLoadImage { get; set; }
  public byte[] Thumbnail { get; set; }
  public GroupSets GroupSets { get; set; }
  public Assemblies Assemblies { get; set; }
  public CategoryDefinitions Categories { get; set; }
  public MaterialsDefinitions Materials { get; set; }
  public FamilyDefinitions Families { get; set; }
  public UnitOfMeasureDefinitions Units { get; set; }
  public PropertyDefinitions Properties { get; set; }
  public FloorplanGeometry Geometry { get; set; }

  public static async Task<SplnxDocumentModel> LoadAsync(FileStream stream, bool loadImage = true, bool forceLoadImage = false,
                                                         CancellationToken ct = default) {
    ArgumentNullException.ThrowIfNull(stream);
    ct.ThrowIfCancellationRequested();

    SplnxDocumentModel result = new();

    try {
      using Package pkg = Package.Open(stream);
      result.Metadata = LoadMetadata(pkg);

      if(loadImage) {
        // The loadImage parameter is reused: from here on it holds the outcome of the checks, not
        // the caller's request.
        loadImage = DrawingImageSizeAnalyzer.CanLoadBackingImage(result.Metadata.Width, result.Metadata.Height);

        // A failed size check is retried once after a full collection, and only when the branch
        // flag allows it.
        if(BranchBehaviors.IsGcForDrawingsEnabled && !loadImage) {
          // Force garbage collection and rerun the check
          GC.Collect();
          GC.WaitForPendingFinalizers();

          loadImage = DrawingImageSizeAnalyzer.CanLoadBackingImage(result.Metadata.Width, result.Metadata.Height);
        }

        // Below 100 MB (104,857,600 bytes) of known available memory, loadImage is set to false
        // regardless of the size check; unknown memory (0, MemoryUsage.Undefined) loads it.
        var availableMemory = DrawingImageSizeAnalyzer.GetAvailableMemory();

        // This overrides the size check in both directions: with 50 MB free the image is skipped
        // even if it fits, and with 0 reported it is loaded even if the check failed; at 200 MB
        // the size result stands.
        if(availableMemory <= 0)
          loadImage = true;
        else if(availableMemory < 100 * 1024 * 1024)
          loadImage = false;

        // CanLoadImage is set only when an image was requested; with loadImage false it stays
        // false.
        result.CanLoadImage = loadImage || forceLoadImage;
      }

      // Awaited inside the using scope so the package stays open until the parser finishes;
      // forceLoadImage bypasses every check above, and a cancellation raised here is caught below
      // and returns null.
      await SplnxParserSelector.GetParser(result.Metadata).Fill(result, pkg, loadImage || forceLoadImage, ct);
      return result;
    } catch(Exception ex) {
      ExceptionHandler.OnIgnoredException(ex);
      return null;
    }
  }

  public static async Task<byte[]> LoadThumbnailAsync(FileStream stream, CancellationToken ct) {
    ct.ThrowIfCancellationRequested();

    try {
      using Package pkg = Package.Open(stream);
      return await SplnxParserSelector.GetParser(LoadMetadata(pkg)).LoadThumbnailAsync(pkg, ct);
    } catch(Exception ex) {
      ExceptionHandler.OnIgnoredException(ex);
      return null;
    }
  }

  private static PackageMetadata LoadMetadata(Package pkg) {
    // SingleOrDefault throws when more than one such relationship exists, which the callers' catch
    // turns into null.
    PackageRelationship relationship = pkg.GetRelationshipsByType(MetadataRelUrl).SingleOrDefault();

    // A package without the relationship gets PackageMetadata.Empty, which still goes through
    // parser selection.
    if(relationship == null)
      return PackageMetadata.Empty;

    using Stream stream = pkg.GetPart(relationship.TargetUri).GetStream();

    return PackageMetadata.Load(stream);
  }
}
