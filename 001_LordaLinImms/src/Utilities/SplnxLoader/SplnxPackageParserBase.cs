/*
 * Serves as the base for the versioned package parsers: subclasses implement Fill to populate a
 * SplnxDocumentModel from an opened Package. The helpers find a part through the single
 * relationship of a given type. LoadPngAsync returns a part's raw bytes. LoadImageAsync decodes
 * the floor plan into an SKImage and records whether it is missing; it logs and swallows read and
 * decode failures instead of throwing.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using SkiaSharp;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public abstract class SplnxPackageParserBase : ISplnxParser
{
    private ILogger? logger;

    /// <summary>
    /// The logger is created once, on first access, and is named after the concrete parser type
    /// rather than this base class.
    /// </summary>
    protected ILogger Logger => LazyInitializer.EnsureInitialized(ref logger, () => Logging.GetLogger(GetType()));

    protected const string Urn = "urn:LordaLin:RMEPx/StackingOrderPlanner";
    protected const string ImageRelType = "urn:LordaLin:RMEPx/StackingOrderPlanner/FloorPlan";

    public abstract Task Fill(SplnxDocumentModel documentModel, Package pkg, bool loadImage = true, CancellationToken ct = default);

    /// <summary>
    /// The base class has no thumbnail and returns null; SplnxPackageParserV3 overrides this.
    /// </summary>
    public virtual Task<byte[]?> LoadThumbnailAsync(Package pkg, CancellationToken ct = default)
        => Task.FromResult<byte[]?>(null);

    protected static async Task<byte[]?> LoadPngAsync(Package pkg, string relType, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // A missing relationship gives null, but more than one relationship of this type makes
        // SingleOrDefault throw to the caller.
        PackageRelationship? relationship = pkg.GetRelationshipsByType(relType).SingleOrDefault();
        if (relationship is null)
        {
            return null;
        }

        await using Stream stream = pkg.GetPart(relationship.TargetUri).GetStream();
        await using MemoryStream memStream = new();
        await stream.SafeCopyToAsync(memStream, ct);
        return memStream.ToArray();
    }

    protected async Task LoadImageAsync(SplnxDocumentModel documentModel, Package pkg, string relType, bool loadImage = true, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(documentModel);
        ct.ThrowIfCancellationRequested();

        // Both fields are reset first, so a model reused across loads does not keep an earlier
        // image or flag.
        documentModel.Image = null;
        documentModel.IsImageMissing = false;

        // This lookup sits outside the try, so duplicate relationships throw instead of being
        // logged.
        PackageRelationship? relationship = pkg.GetRelationshipsByType(relType).SingleOrDefault();
        if (relationship is null)
        {
            // IsImageMissing becomes true only when the relationship or its target part is absent.
            // A skipped load, an unreadable or empty stream, or a failed decode leaves it false
            // with Image null.
            documentModel.IsImageMissing = true;
            return;
        }

        try
        {
            if (!pkg.PartExists(relationship.TargetUri))
            {
                Logger.LogWarning("Image package part is missing for relationship type {RelationshipType}", relType);
                documentModel.IsImageMissing = true;
                return;
            }

            // When loadImage is false the part's existence is still checked, so IsImageMissing
            // stays correct without any decoding.
            if (!loadImage)
            {
                return;
            }

            await using Stream stream = pkg.GetPart(relationship.TargetUri).GetStream();
            if (!stream.CanRead)
            {
                Logger.LogWarning("Image package part stream is not readable for relationship type {RelationshipType}", relType);
                return;
            }

            // Only seekable streams are checked first; a non-seekable stream goes straight to the
            // decoder.
            if (stream.CanSeek)
            {
                if (stream.Length == 0)
                {
                    Logger.LogWarning("Image package part stream is empty for relationship type {RelationshipType}", relType);
                    return;
                }

                long originalPosition = stream.Position;
                try
                {
                    // This reads up to 8 bytes only to confirm that data is present, then restores
                    // the position so the decoder starts from the original spot.
                    byte[] probe = new byte[8];
                    int bytesRead = await stream.ReadAsync(probe, ct);
                    if (bytesRead == 0)
                    {
                        Logger.LogWarning("No data could be read from image package part stream for relationship type {RelationshipType}", relType);
                        return;
                    }

                    stream.Position = originalPosition;
                }
                catch (Exception)
                {
                    Logger.LogWarning("Image package part stream could not be validated for relationship type {RelationshipType}", relType);
                    return;
                }
            }

            documentModel.Image = SKImage.FromEncodedData(stream);
            if (documentModel.Image is null)
            {
                Logger.LogWarning("Image package part could not be decoded for relationship type {RelationshipType}", relType);
            }
        }
        catch (Exception)
        {
            Logger.LogWarning("Image package part could not be loaded for relationship type {RelationshipType}", relType);
        }
    }
}
