/*
 * Converts a device update between its client DTO and entity in both directions.
 * DeploymentUpdateMapper fills the shared deployment-update fields, then the issue, the history
 * and the two asset references are each converted through the mapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceUpdateMapper
{
    internal static Entities.DeviceUpdate Map(Client.DeviceUpdate_DTO input, Entities.DeviceUpdate output, IMapper mapper)
    {
        DeploymentUpdateMapper.Map(input, output, mapper);
        output.DeviceIssue = mapper.Map<Entities.DeviceIssue>(input.DeviceIssue);
        output.History = mapper.Map<Entities.DeviceHistory>(input.History);
        // Installed and uninstalled assets map to the same Asset type but are kept as separate
        // references, so swapping these two lines would swap which asset counts as installed.
        output.InstalledAsset = mapper.Map<Entities.Asset>(input.InstalledAsset);
        output.UninstalledAsset = mapper.Map<Entities.Asset>(input.UninstalledAsset);
        return output;
    }

    internal static Client.DeviceUpdate_DTO Map(Entities.DeviceUpdate input, Client.DeviceUpdate_DTO output, IMapper mapper)
    {
        DeploymentUpdateMapper.Map(input, output, mapper);
        output.DeviceIssue = mapper.Map<Client.DeviceIssue_DTO>(input.DeviceIssue);
        output.History = mapper.Map<Client.DeviceHistory_DTO>(input.History);
        output.InstalledAsset = mapper.Map<Client.Asset_DTO>(input.InstalledAsset);
        output.UninstalledAsset = mapper.Map<Client.Asset_DTO>(input.UninstalledAsset);
        return output;
    }
}
