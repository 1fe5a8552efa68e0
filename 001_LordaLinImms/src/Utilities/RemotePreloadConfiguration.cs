/*
 * Holds the inputs for one remote preload run as plain settable properties. UserSession and Path
 * start as null-forgiven defaults, so the manager validates them itself before use.
 */
namespace LordaLin.Imms.Utilities;

public sealed class RemotePreloadConfiguration
{
    public PreloadOptionType PreloadOptionType { get; set; }
    public DataLoader.DataLoaderSubType PreloadOptionSubType { get; set; }
    public UserSession UserSession { get; set; } = default!;
    public ISet<long>? AllSelectedContractIds { get; set; }
    public ISet<long>? ContractIdsToLoad { get; set; }
    public ISet<long>? ContractIdsToDelete { get; set; }
    public bool IncludeFiles { get; set; }
    public string Path { get; set; } = default!;
    public IProgress<ProgressUpdate>? Progress { get; set; }
    public bool IsNewSystemPreload { get; set; }
}
