/*
 * Holds device filter key strings. Contract, Location and System match the CaseFilterKeys values,
 * and StateKey is "Status".
 */
namespace LordaLin.Imms.ViewModels;

public static class DeviceFilterKeys
{
    public const string ContractKey = "Contract";
    public const string LocationKey = "Location";
    public const string StateKey = "Status";
    public const string TypeKey = "Type";
    public const string SystemKey = "System";
}
