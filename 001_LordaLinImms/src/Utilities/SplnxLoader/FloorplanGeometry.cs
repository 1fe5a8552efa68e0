/*
 * XML root list of assembly polygons. BuildUp attaches each polygon to its assembly through one
 * shared ID lookup, and skips the work when the list is empty.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

[XmlRoot("FloorplanGeometry", Namespace = McdNameSpace)]
public class FloorplanGeometry :
    Definitions<FloorplanGeometry, AssemblyPolygon>
{
    public void BuildUp(ICollection<Assembly> aDef)
    {
        if (Count == 0) return;

        BuildUp(aDef.ById(a => a.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    internal void BuildUp(Dictionary<int, Assembly> aDef)
    {
        foreach (var group in this)
            group.BuildUp(aDef);
    }
}
