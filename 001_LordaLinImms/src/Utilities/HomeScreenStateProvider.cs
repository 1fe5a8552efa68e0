/*
 * Builds the per-contract expanded flags for the home screen from what the user session has
 * stored, matched to the current contract sync ids. LoadModels only reads from the session;
 * changes are stored only when SaveModels is called.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities;

public sealed class HomeScreenStateProvider : IHomeScreenStateProvider
{
    private readonly IHasUserSession hasUserSession;

    public HomeScreenStateProvider(IHasUserSession hasUserSession)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    }

    public List<HomeScreenViewModel.ContractCategoriesExpandedModel> LoadModels(HashSet<long> contractSyncIds)
    {
        List<HomeScreenViewModel.ContractCategoriesExpandedModel> existing
            = hasUserSession.GetHomeScreenContractCategoriesExpandedModels();

        // When nothing is saved, a single contract starts expanded and multiple contracts all
        // start collapsed.
        if (existing is null || existing.Count == 0)
            return GenerateDefaultModels(contractSyncIds);

        return GenerateForExistingModels(contractSyncIds, existing);
    }

    public void SaveModels(List<HomeScreenViewModel.ContractCategoriesExpandedModel> models)
    {
        ArgumentNullException.ThrowIfNull(models);
        hasUserSession.SetHomeScreenContractCategoriesExpandedModels(models);
    }

    private static List<HomeScreenViewModel.ContractCategoriesExpandedModel> GenerateForExistingModels(
        HashSet<long> contractSyncIds,
        List<HomeScreenViewModel.ContractCategoriesExpandedModel> existingModels)
    {
        // Brings the saved list in line with the current ids: collapsed entries are appended for
        // new ids, then entries for ids no longer present are removed, and the rest keep their
        // saved flags. Example: saved 1 and 2 with ids {2, 3}: 3 is appended collapsed and 1 is
        // removed, giving [2, 3], where 2 keeps its flag.
        var toAddIds = contractSyncIds.Except(existingModels.Select(x => x.ContractSyncId)).ToHashSet();

        if (toAddIds.Count > 0)
            existingModels.AddRange(toAddIds.Select(GenerateDefaultModel));

        var removeContractSyncIds = existingModels.Select(x => x.ContractSyncId).Except(contractSyncIds).ToHashSet();
        if (removeContractSyncIds.Count > 0)
            existingModels.RemoveAll(model => removeContractSyncIds.Contains(model.ContractSyncId));

        // The list read from the session is modified in place and returned as the same object.
        return existingModels;
    }

    private static List<HomeScreenViewModel.ContractCategoriesExpandedModel> GenerateDefaultModels(HashSet<long> contractSyncIds)
    {
        if (contractSyncIds.Count == 1)
            return [new() { ContractSyncId = contractSyncIds.First(), IsExpanded = true }];
        else
            return contractSyncIds.Select(GenerateDefaultModel).ToList();
    }

    private static HomeScreenViewModel.ContractCategoriesExpandedModel GenerateDefaultModel(long contractSyncId)
        => new() { ContractSyncId = contractSyncId, IsExpanded = false };
}
