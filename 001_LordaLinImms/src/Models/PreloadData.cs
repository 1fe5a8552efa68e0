using System.Runtime.Serialization;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

[DataContract]
public sealed partial class PreloadData : ReactiveObject
{
    [property: DataMember]
    [Reactive]
    private PreloadOptionType optionType;

    [DataMember]
    public ISet<long> ContractIdsToPreload { get; set; } = new HashSet<long>();

    public void Update(
        PreloadOptionType optionType,
        ISet<long> contractIdsToPreload)
    {
        ArgumentNullException.ThrowIfNull(contractIdsToPreload);

        // Reset known ids if not the last selected option
        if (OptionType != optionType)
        {
            ContractIdsToPreload.Clear();
        }

        // With no ids supplied, only the option changes and the existing set stays untouched.
        if (!contractIdsToPreload.Any())
        {
            // If contractIdsToPreload is empty then just set the new option,
            // passing through ByAssignment first to force a change notification
            OptionType = PreloadOptionType.ByAssignment;
            OptionType = optionType;
            return;
        }

        // In case all the new ids are contained in the pre-existing preloaded contract ids, then remove them
        if (contractIdsToPreload.IsSubsetOf(ContractIdsToPreload))
        {
            ContractIdsToPreload.ExceptWith(contractIdsToPreload);
        }
        // Otherwise merge the supplied ids with the existing ones
        else
        {
            ContractIdsToPreload.UnionWith(contractIdsToPreload);
        }

        // Change to ByAssignment first, so that setting any other option afterwards
        // always raises a change notification, even if the option itself is unchanged.
        OptionType = PreloadOptionType.ByAssignment;
        OptionType = optionType;
    }
}
