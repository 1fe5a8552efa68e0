/*
 * XML root list of group sets. One assembly lookup is built and passed down to every set, unless
 * the list is empty.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

[XmlRoot("GroupSets", Namespace = McdNameSpace)]
public class GroupSets :
    Definitions<GroupSets, GroupSet>
{
    public void BuildUp(ICollection<Assembly> aDef)
    {
        if (Count == 0) return;

        BuildUp(aDef.ById(a => a.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    internal void BuildUp(Dictionary<int, Assembly> aDef)
    {
        foreach (var groupSet in this)
            groupSet.BuildUp(aDef);
    }
}
