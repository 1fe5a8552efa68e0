/*
 * Reads the layout in which each definition collection lives in its own XML part. Each part is
 * found through a relationship type formed from the shared Urn and the collection type's name, the
 * same naming SplnxWriter uses when saving. Fill loads the image, then every collection, then
 * links them by id with BuildUp calls ordered by dependency: families receive categories and
 * units, materials receive families, assemblies receive materials and property definitions, and
 * group sets and geometry receive assemblies.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities.SplnxLoader;

internal class SplnxPackageParserV2 : SplnxPackageParserBase
{
    public override async Task Fill(SplnxDocumentModel documentModel, Package pkg, bool loadImage = true, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        await LoadImageAsync(documentModel, pkg, ImageRelType, loadImage, ct);

        documentModel.Units = LoadDefinitions<UnitOfMeasureDefinitions, UnitOfMeasure>(pkg);
        documentModel.Categories = LoadDefinitions<CategoryDefinitions, Category>(pkg);
        documentModel.Families = LoadDefinitions<FamilyDefinitions, FamilyDefinition>(pkg);
        documentModel.Materials = LoadDefinitions<MaterialsDefinitions, MaterialDefinition>(pkg);
        documentModel.Properties = LoadDefinitions<PropertyDefinitions, PropertyDefinition>(pkg);
        documentModel.Assemblies = LoadDefinitions<Assemblies, Assembly>(pkg);
        documentModel.GroupSets = LoadDefinitions<GroupSets, GroupSet>(pkg);
        documentModel.Geometry = LoadDefinitions<FloorplanGeometry, AssemblyPolygon>(pkg);

        Dictionary<int, Category> categoriesIndex = DefinitionIndex.ById(documentModel.Categories, c => c.Id);
        Dictionary<int, UnitOfMeasure> unitsIndex = DefinitionIndex.ById(documentModel.Units, u => u.Id);
        documentModel.Families.BuildUp(categoriesIndex, unitsIndex);

        Dictionary<int, FamilyDefinition> families = DefinitionIndex.ById(documentModel.Families, f => f.Id);
        documentModel.Materials.BuildUp(families);

        Dictionary<int, MaterialDefinition> materials = DefinitionIndex.ById(documentModel.Materials, m => m.Id);
        Dictionary<int, PropertyDefinition> propertyDefinitions = DefinitionIndex.ById(documentModel.Properties, p => p.Id);
        documentModel.Assemblies.BuildUp(materials, propertyDefinitions);
        Dictionary<int, Assembly> assemblies = DefinitionIndex.ById(documentModel.Assemblies, a => a.Id);
        documentModel.GroupSets.BuildUp(assemblies);
        documentModel.Geometry.BuildUp(assemblies);
    }

    private static TColl LoadDefinitions<TColl, TValue>(Package pkg)
        where TColl : Definitions<TColl, TValue>, new()
    {
        // For example, Assemblies is found under the relationship type Urn + "/Assemblies".
        string relType = Urn + "/" + typeof(TColl).Name;
        // More than one relationship of this type makes SingleOrDefault throw.
        PackageRelationship? relationship = pkg.GetRelationshipsByType(relType).SingleOrDefault();
        if (relationship is null)
        {
            // A missing part yields an empty collection rather than null, so a package that lacks
            // this collection still reaches the BuildUp steps.
            return new TColl();
        }
        using Stream stream = pkg.GetPart(relationship.TargetUri).GetStream();
        return Definitions<TColl, TValue>.Load(stream);
    }
}
