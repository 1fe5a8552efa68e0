/*
 * Writes a document model as a new package on the given stream: the floor plan image and the
 * thumbnail as PNG parts, each definition collection as its own XML part, and the package metadata
 * last. Every part gets a package-level relationship, and the parsers use its type to find the
 * part again. Definition parts are named /TypeName.xml with relationship type Urn plus /TypeName,
 * which is exactly what SplnxPackageParserV2 looks up. A null image, collection or metadata is
 * skipped, so neither a part nor a relationship is written for it.
 */
using System;
using System.IO;
using System.IO.Packaging;
using LordaLin.Imms.Models;
using SkiaSharp;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public class SplnxWriter
{
    private const string Urn = "urn:LordaLin:RMEPx/StackingOrderPlanner";
    private const string ImageRelType = "urn:LordaLin:RMEPx/StackingOrderPlanner/FloorPlan";
    private const string ThumbnailRelType = "http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail";
    private const string ImageType = "image/png";

    public void Save(Stream stream, SplnxDocumentModel doc)
    {
        // FileMode.Create starts a fresh package, and disposing it at the end of Save flushes the
        // parts to the stream.
        using var pkg = Package.Open(stream, FileMode.Create);
        // The image is written from its encoded data; a null Image gives null data, so no floor
        // plan part is written.
        using var data = doc.Image?.EncodedData;
        SavePng(pkg, ImageType, data, "/FloorPlan.png", ImageRelType);
        SavePng(pkg, ImageType, doc.Thumbnail, "/FloorPlan_Thumbnail.png", ThumbnailRelType);
        SaveDefinitions<UnitOfMeasureDefinitions, UnitOfMeasure>(pkg, doc.Units);
        SaveDefinitions<CategoryDefinitions, Category>(pkg, doc.Categories);
        SaveDefinitions<PropertyDefinitions, PropertyDefinition>(pkg, doc.Properties);
        SaveDefinitions<MaterialsDefinitions, MaterialDefinition>(pkg, doc.Materials);
        SaveDefinitions<FamilyDefinitions, FamilyDefinition>(pkg, doc.Families);
        SaveDefinitions<Assemblies, Assembly>(pkg, doc.Assemblies);
        SaveDefinitions<FloorplanGeometry, AssemblyPolygon>(pkg, doc.Geometry);
        SaveDefinitions<GroupSets, GroupSet>(pkg, doc.GroupSets);
        SaveMetadata(pkg, doc.Metadata);
    }

    private static void SaveDefinitions<TColl, TValue>(Package pkg, TColl definitions)
        where TColl : Definitions<TColl, TValue>, new()
    {
        if (definitions is null) return;
        // For example, Assemblies is written to /Assemblies.xml under the relationship type Urn +
        // "/Assemblies".
        string relType = Urn + "/" + typeof(TColl).Name;
        string name = "/" + typeof(TColl).Name + ".xml";
        var prt = pkg.CreatePart(new Uri(name, UriKind.Relative), "text/xml", CompressionOption.Maximum);
        using (var stream = prt.GetStream())
            definitions.Save(stream);
        pkg.CreateRelationship(prt.Uri, TargetMode.Internal, relType);
    }

    /// <summary>
    /// This overload writes the floor plan's SKData; the byte[] overload below writes the
    /// thumbnail.
    /// </summary>
    private static void SavePng(Package pkg, string imageType, SKData? data, string name, string relType)
    {
        if (data == null)
            return;
        var uri = new Uri(name, UriKind.Relative);
        var part = pkg.CreatePart(uri, imageType, CompressionOption.Maximum);
        using (var stream = part.GetStream())
        {
            data.SaveTo(stream);

            // add relationship
            pkg.CreateRelationship(part.Uri, TargetMode.Internal, relType);
        }
    }

    private static void SavePng(Package pkg, string imageType, byte[]? bmp, string name, string relType)
    {
        if (bmp is null)
        {
            return;
        }

        var uri = new Uri(name, UriKind.Relative);
        PackagePart part = pkg.CreatePart(uri, imageType, CompressionOption.Maximum);
        using (Stream stream = part.GetStream())
        {
            stream.Write(bmp, 0, bmp!.Length);

            // add relationship
            pkg.CreateRelationship(part.Uri, TargetMode.Internal, relType);
        }
    }

    private static void SaveMetadata(Package pkg, PackageMetadata metadata)
    {
        if (metadata == null)
            return;
        // Metadata has a fixed part name and the relationship type Urn + "/PackageMetadata".
        var prt = pkg.CreatePart(new Uri("/PackageMetadata.xml", UriKind.Relative), "text/xml", CompressionOption.Maximum);

        using (var stream = prt.GetStream())
            metadata.Save(stream);

        pkg.CreateRelationship(prt.Uri, TargetMode.Internal, Urn + "/PackageMetadata");
    }
}
