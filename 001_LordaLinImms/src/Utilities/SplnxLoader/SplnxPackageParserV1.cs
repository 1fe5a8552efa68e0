/*
 * Reads the oldest package layout. In it, one SVG document part carries the assemblies, their
 * properties and their outline polygons, and an optional XML part carries the stacking groups.
 * Fill replaces the model's collections with empty ones and sets the metadata version to 1.1, then
 * parses the SVG, loads the floor plan image, and loads the groups last. The groups must come last
 * because they look up assembly ids among the assemblies the SVG produced. The package does not
 * store property definitions; they are created from property names as they appear, with ids taken
 * from a counter on the parser instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities.SplnxLoader;

using Color = System.Drawing.Color;
using LoadOptions = System.Xml.Linq.LoadOptions;

internal class SplnxPackageParserV1 : SplnxPackageParserBase
{
    private const string SvgRelType = "urn:LordaLin:RMEPx/StackingOrderPlanner/Document";
    private const string GroupsRelType = "urn:LordaLin:RMEPx/StackingOrderPlanner/Groups";
    private const string SvgUri = "{http://www.w3.org/2000/svg}";
    private const string RMEPxUri = "{urn:LordaLin:RMEPx}";

    /// <summary>
    /// This holds the next id for a property definition created while parsing. It starts at 0 for
    /// each parser instance and is shared by all areas, so ids run 0, 1, 2 in order of first
    /// appearance.
    /// </summary>
    private int defLastId;

    public override async Task Fill(SplnxDocumentModel documentModel, Package package, bool loadImage = true, CancellationToken ct = default)
    {
        if (package == null)
        {
            throw new ArgumentNullException(nameof(package));
        }

        ct.ThrowIfCancellationRequested();

        // Single throws unless exactly one document relationship exists, so a package without the
        // SVG part fails here.
        PackageRelationship imgRs = package.GetRelationshipsByType(SvgRelType).Single();
        documentModel.Properties = new PropertyDefinitions();
        documentModel.Assemblies = new Assemblies();
        documentModel.Metadata = new PackageMetadata {Version = "1.1"};
        documentModel.Categories = new CategoryDefinitions();
        documentModel.Units = new UnitOfMeasureDefinitions();
        documentModel.Materials = new MaterialsDefinitions();
        documentModel.Geometry = new FloorplanGeometry();
        await LoadPlanAsync(package.GetPart(imgRs.TargetUri).GetStream(), documentModel, ct);
        await LoadImageAsync(documentModel, package, ImageRelType, loadImage, ct);
        await LoadGroupsAsync(package, documentModel, ct);
    }

    private static async Task LoadGroupsAsync(Package pkg, SplnxDocumentModel doc, CancellationToken ct = default)
    {
        // The groups part is optional; when it is absent this method does not assign GroupSets.
        PackageRelationship? relationship = pkg.GetRelationshipsByType(GroupsRelType).SingleOrDefault();
        if (relationship is null)
        {
            return;
        }

        Stream stream = pkg.GetPart(relationship.TargetUri).GetStream();
        XDocument document = await XDocument.LoadAsync(stream, LoadOptions.None, ct);

        XElement? groupsElement = document.Element("groups");
        if (groupsElement is null)
        {
            throw new FormatException("groups");
        }

        List<Group> groups = new List<Group>();

        var assemblies = DefinitionIndex.ById(doc.Assemblies, a => a.Id);
        foreach (XElement groupElement in groupsElement.Elements("group"))
        {
            string? name = groupElement.Attribute("name")?.Value;
            Color color = ColorConverter.HexStringToColor(groupElement.Attribute("color")?.Value);
            Group group = new Group {Color = color, Name = name};

            // The items list is split on spaces, commas and semicolons, so "3, 5;7" gives [3, 5,
            // 7]. A missing attribute throws NullReferenceException, and a non-numeric token makes
            // int.Parse throw.
            int[] items = (groupElement.Attribute("items")?.Value.Split(new[] {' ', ',', ';'}, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray())
                ?? throw new NullReferenceException("items");
            // Each id keeps its position as Index, so [3, 5, 7] becomes the records (3, 0), (5, 1)
            // and (7, 2).
            group.AssemblyRecords = items.Select((area, i) => new AssemblyRecord {AssemblyId = area, Index = i}).ToArray();
            group.BuildUp(assemblies);
            groups.Add(group);
        }

        // Every group read from the file ends up in a single set named Stacking.
        doc.GroupSets =
        [
            new GroupSet {Name = "Stacking", Groups = groups.ToArray()}
        ];
    }

    private async Task LoadPlanAsync(Stream stream, SplnxDocumentModel doc, CancellationToken ct = default)
    {
        // The root must be svg in the SVG namespace. Only its direct g children are read, and each
        // one becomes one assembly.
        XElement? e = (await XDocument.LoadAsync(stream, LoadOptions.None, ct)).Element(SvgUri + "svg");
        if (e is null)
        {
            throw new FileFormatException("svg");
        }

        // The dictionary is shared across all areas, so a property name that appears in several
        // areas maps to one definition.
        Dictionary<string, PropertyDefinition> propertyDefinitionsByName = new();

        foreach (XElement g in e.Elements(SvgUri + "g"))
        {
            doc.Assemblies.Add(ParseArea(g, doc, propertyDefinitionsByName));
        }
    }

    /// <summary>
    /// Builds one assembly from an SVG group. The g id becomes Id; the object element supplies the
    /// type, an optional unique id, the name and the properties; the polygon becomes the assembly's
    /// geometry entry. A missing metadata, object, numeric id, type, polygon or points value throws
    /// FormatException.
    /// </summary>
    private Assembly ParseArea(XElement g, SplnxDocumentModel doc, Dictionary<string, PropertyDefinition> propertyDefinitionsByName)
    {
        XElement? metadata = g.Element(SvgUri + "metadata");
        if (metadata is null)
        {
            throw new FormatException("metadata");
        }

        XElement? obj = metadata.Element(RMEPxUri + "object");
        if (obj is null)
        {
            throw new FormatException("object");
        }

        XAttribute? gIdAttribute = g.Attribute("id");
        if (gIdAttribute is null || !int.TryParse(gIdAttribute.Value, out int gId))
        {
            throw new FormatException("id");
        }

        XAttribute? objTypeAttribute = obj.Attribute("type");
        if (objTypeAttribute is null)
        {
            throw new FormatException("type");
        }

        Assembly a = new Assembly {Id = gId, Type = objTypeAttribute.Value, IsHidden = false};

        XAttribute? objIdAttribute = obj.Attribute("id");
        if (objIdAttribute != null)
        {
            a.UniqueId = objIdAttribute.Value;
        }

        XAttribute? objNameAttribute = obj.Attribute("name");
        if (objNameAttribute != null)
        {
            a.Name = objNameAttribute.Value;
        }

        XElement? properties = obj.Element(RMEPxUri + "properties");

        List<AssemblyProperty> props = new List<AssemblyProperty>();
        if (properties != null)
        {
            // Descendants finds property elements at any depth below properties, not just the
            // direct children.
            foreach (XElement property in properties.Descendants(RMEPxUri + "property"))
            {
                XAttribute? propertyNameAttribute = property.Attribute("name");
                if (propertyNameAttribute is null)
                {
                    throw new FormatException("name");
                }

                // The first use of a name creates a string-typed definition with the next counter
                // id. For example, Label and then Area in one area get ids 0 and 1, and a later
                // area's Label reuses id 0.
                if (!propertyDefinitionsByName.TryGetValue(propertyNameAttribute.Value, out PropertyDefinition? propertyDefinition))
                {
                    propertyDefinition = new PropertyDefinition {Id = defLastId++, Name = propertyNameAttribute.Value, Type = "string"};
                    doc.Properties.Add(propertyDefinition);
                    propertyDefinitionsByName.Add(propertyNameAttribute.Value, propertyDefinition);
                }

                // A property named Label, in any letter case, overrides the object's name
                // attribute; if several appear, the last one wins.
                if (propertyDefinition.Name.Equals("Label", StringComparison.InvariantCultureIgnoreCase))
                {
                    a.Name = property.Value;
                }

                props.Add(new AssemblyProperty {PropertyDefinition = propertyDefinition, Value = property.Value});
            }
        }

        a.BillOfMaterials = Array.Empty<BillOfMaterialsRecord>();
        a.Properties = props.ToArray();

        XElement? polygonElement = g.Element(SvgUri + "polygon");
        if (polygonElement is null)
        {
            throw new FormatException("polygon");
        }

        XAttribute? pointsAttribute = polygonElement.Attribute("points");
        if (pointsAttribute is null)
        {
            throw new FormatException("points");
        }

        AssemblyPolygon ap = new AssemblyPolygon {Assembly = a};
        string[] polygonPoints = pointsAttribute.Value.Split(new[] {' ', ',', ';'}, StringSplitOptions.RemoveEmptyEntries);

        // Tokens must pair up as x and y, so an empty list or an odd count such as three numbers
        // is rejected.
        if (polygonPoints.Length == 0 || polygonPoints.Length % 2 != 0)
        {
            throw new FormatException("points");
        }

        ap.Points = new Point[polygonPoints.Length / 2];

        for (int i = 0; i < polygonPoints.Length; i += 2)
        {
            double x = double.Parse(polygonPoints[i], CultureInfo.InvariantCulture);
            double y = double.Parse(polygonPoints[i + 1], CultureInfo.InvariantCulture);
            // Parsing uses the invariant culture, so the decimal separator is a dot. The int cast
            // truncates toward zero, so "10.7,20 -3.9,40" yields the points (10, 20) and (-3, 40).
            ap.Points[i / 2] = new Point((int) x, (int) y);
        }

        doc.Geometry.Add(ap);

        return a;
    }
}
