// Stand-in for the maintenance server: the production-cell download (ProductionCell/Tasks, ProductionCell/SRWT) and the user's cells.
using LordaLin.Imms.Client;

namespace ImmsServer;

/// <summary>
/// A production cell covers the device types its ProductionCellDeviceType entries name: its devices are those of
/// the contracts with such a type, its device tasks and cases those that refer to its devices, its work tickets
/// those of its cases.
/// </summary>
public static class ProductionCellEndpoints
{
    public static void Map(RouteGroupBuilder secured)
    {
        secured.MapGet("User/{userId:long}/ProductionCell", (long userId, ServerState state) =>
            Wire.List(state, state.Query("ProductionCellPerson", null, null, null, dto => ((ProductionCellPerson_DTO)dto).Assignee?.Id == userId).Data));
        secured.MapPost("ProductionCell/Tasks", async (HttpRequest request, ServerState state) =>
        {
            var config = await Wire.Read<ProductionCellTaskConfig>(state, request);
            DateTime? after = Time(config.UpdatedAfter);
            var (devices, deviceIds) = Devices(state, config.ContractIds, config.ProductionCellIds, after);
            var all = deviceIds.ToHashSet();
            var (tasks, taskIds) = state.Query("DeviceTask", null, after, null, dto => Refers(dto, all));
            var (cases, caseIds) = state.Query("SR", config.ContractIds, after, null, dto => Refers(dto, all));
            var (tickets, ticketIds) = Tickets(state, caseIds, after);
            return Wire.Json(state, new ProductionCellTaskData
            {
                Devices = devices.OfType<Device_MDTO>().ToList(), AllDeviceIds = all,
                DeviceTasks = tasks.OfType<DeviceTask_DTO>().ToList(), AllDeviceTaskIds = taskIds.ToHashSet(),
                Srs = cases.OfType<SR_MDTO>().ToList(), AllSRIds = caseIds.ToHashSet(),
                WorkTickets = tickets.OfType<WT_MDTO>().ToList(), AllWorkTicketIds = ticketIds.ToHashSet(),
            });
        });
        secured.MapPost("ProductionCell/SRWT", async (HttpContext http, ServerState state) =>
        {
            var config = await Wire.Read<ProductionCellCaseWorkTicketConfig>(state, http.Request);
            DateTime? after = Time(config.UpdatedAfter);
            long userId = Wire.User(http).Id;
            var all = Devices(state, config.ContractIds, config.ProductionCellIds, null).Ids.ToHashSet();
            var (cases, caseIds) = state.Query("SR", config.ContractIds, after, null, dto => dto is SR_DTO sr
                && (Refers(sr, all) || config.PullAllOpenSRs && sr.Closed is null || config.PullCreatedByUserSRs && sr.CreatedBy?.Id == userId)
                && (config.IncludeClosedSRs || sr.Closed is null)
                && (!config.LimitToCurrentUser || Mentions(sr, userId)));
            return Wire.Json(state, new ProductionCellCaseWorkTicketData
            {
                Cases = cases.OfType<SR_MDTO>().ToList(),
                WorkTickets = Tickets(state, caseIds, after).Data.OfType<WT_MDTO>().ToList(),
            });
        });
    }

    /// <summary>The devices of the contracts whose type one of the cells covers (changed after the time), and all their ids.</summary>
    private static (List<EntityWithId_DTO> Data, List<long> Ids) Devices(ServerState state, ISet<long> contracts, ISet<long> cells, DateTime? after)
    {
        var types = state.Query("ProductionCellDeviceType", null, null, null, dto => cells?.Contains(((ProductionCellDeviceType_DTO)dto).ProductionCell?.Id ?? 0) == true)
            .Data.Select(dto => ((ProductionCellDeviceType_DTO)dto).DeviceType?.Id).ToHashSet();
        return state.Query("Device", contracts?.ToList(), after, null, dto => types.Contains(((DeviceBase_DTO)dto).Type?.Id));
    }

    private static (List<EntityWithId_DTO> Data, List<long> Ids) Tickets(ServerState state, List<long> caseIds, DateTime? after) =>
        state.Query("WT", null, after, null, dto => caseIds.Contains(((WT_DTO)dto).Sr?.Id ?? 0));

    private static DateTime? Time(long? ms) => ms is long value ? DateTimeOffset.FromUnixTimeMilliseconds(value).UtcDateTime : null;

    private static bool Refers(EntityWithId_DTO dto, ISet<long> ids) => DownloadEndpoints.Refers(dto, ids);

    private static bool Mentions(EntityWithId_DTO dto, long userId) => DownloadEndpoints.Mentions(dto, userId);
}
