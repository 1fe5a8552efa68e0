/*
 * Maps an asset issue record between its DTO and entity forms. For the asset, model, manufacturer,
 * owner, type, device, device issue, device type, location, log, problem cause, resolution, SR,
 * contract and WT, the record carries the navigation object, that item's UUID and a purged date
 * side by side, and each of these is copied separately. Navigation objects go through the IMapper
 * and Symptoms is converted item by item. Every other value is copied by assignment after
 * EntityWithIdMapper fills the base members.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;
internal static class AssetIssueMapper
{
    internal static AssetIssue Map(AssetIssue_DTO input, AssetIssue output, IMapper mapper)
    {
        // The base members are filled by EntityWithIdMapper before the issue-specific members
        // below are set.
        EntityWithIdMapper.Map(input, output, mapper);
        // The navigation object and the matching AssetUUID and AssetPurgedDate below are copied
        // independently, and nothing here checks that the UUID belongs to the object. A DTO that
        // sets AssetUUID but leaves Asset empty still has its UUID copied; the same applies to
        // every other related item.
        output.Asset = mapper.Map<Asset>(input.Asset);
        output.AssetModel = mapper.Map<AssetModel>(input.AssetModel);
        // Manufacturer and owner both map to Organization, so the two roles are told apart only by
        // which property holds them.
        output.AssetModelManufacturer = mapper.Map<Organization>(input.AssetModelManufacturer);
        output.AssetModelManufacturerPurgedDate = input.AssetModelManufacturerPurgedDate;
        output.AssetModelManufacturerUUID = input.AssetModelManufacturerUUID;
        output.AssetModelPurgedDate = input.AssetModelPurgedDate;
        output.AssetModelUUID = input.AssetModelUUID;
        output.AssetOwner = mapper.Map<Organization>(input.AssetOwner);
        output.AssetOwnerPurgedDate = input.AssetOwnerPurgedDate;
        output.AssetOwnerUUID = input.AssetOwnerUUID;
        output.AssetPurgedDate = input.AssetPurgedDate;
        output.AssetType = mapper.Map<AssetType>(input.AssetType);
        output.AssetTypePurgedDate = input.AssetTypePurgedDate;
        output.AssetTypeUUID = input.AssetTypeUUID;
        output.AssetUUID = input.AssetUUID;
        output.Created = input.Created;
        // CreatedBy is a user reference without the UUID and purged-date companions that the other
        // related items carry.
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.Deployed = input.Deployed;
        output.Description = input.Description;
        output.Device = mapper.Map<Device>(input.Device);
        output.DeviceIssue = mapper.Map<DeviceIssue>(input.DeviceIssue);
        output.DeviceIssuePurgedDate = input.DeviceIssuePurgedDate;
        output.DeviceIssueUUID = input.DeviceIssueUUID;
        output.DevicePurgedDate = input.DevicePurgedDate;
        output.DeviceType = mapper.Map<DeviceType>(input.DeviceType);
        output.DeviceTypePurgedDate = input.DeviceTypePurgedDate;
        output.DeviceTypeUUID = input.DeviceTypeUUID;
        output.DeviceUUID = input.DeviceUUID;
        // DowntimeStart, DowntimeEnd and DowntimeMinutes are each copied as given, and the minutes
        // are not recomputed from the two times. A DTO with a 10:00 to 10:30 window and
        // DowntimeMinutes of 45 keeps 45.
        output.DowntimeEnd = input.DowntimeEnd;
        output.DowntimeMinutes = input.DowntimeMinutes;
        output.DowntimeStart = input.DowntimeStart;
        // IssueTimeOccurred and IssueTimeRestored are likewise copied without any ordering check.
        output.IssueTimeOccurred = input.IssueTimeOccurred;
        output.IssueTimeRestored = input.IssueTimeRestored;
        output.Location = mapper.Map<Location>(input.Location);
        output.LocationPurgedDate = input.LocationPurgedDate;
        output.LocationUUID = input.LocationUUID;
        // Log is an AssetIssueJobLog and is converted by the IMapper like any other reference.
        output.Log = mapper.Map<AssetIssueJobLog>(input.Log);
        output.LogPurgedDate = input.LogPurgedDate;
        output.LogUUID = input.LogUUID;
        output.Name = input.Name;
        output.ProblemCause = mapper.Map<ProblemCause>(input.ProblemCause);
        output.ProblemCausePurgedDate = input.ProblemCausePurgedDate;
        output.ProblemCauseUUID = input.ProblemCauseUUID;
        output.Removed = input.Removed;
        output.Resolution = mapper.Map<Resolution>(input.Resolution);
        output.ResolutionPurgedDate = input.ResolutionPurgedDate;
        // ResolutionType is a plain value copied alongside the Resolution object, not derived from
        // it.
        output.ResolutionType = input.ResolutionType;
        output.ResolutionUUID = input.ResolutionUUID;
        output.SerialNum = input.SerialNum;
        // ServiceTimeMinutes is copied as given, with no link to the downtime values above.
        output.ServiceTimeMinutes = input.ServiceTimeMinutes;
        // The types are named SR and WT while the properties are Sr and Wt. SrClosed, SrReportedOn
        // and WtClosed are copied by assignment from the input, not read from the mapped objects.
        output.Sr = mapper.Map<SR>(input.Sr);
        output.SrClosed = input.SrClosed;
        output.SrContract = mapper.Map<Contract>(input.SrContract);
        output.SrContractPurgedDate = input.SrContractPurgedDate;
        output.SrContractUUID = input.SrContractUUID;
        output.SrPurgedDate = input.SrPurgedDate;
        output.SrReportedOn = input.SrReportedOn;
        output.SrUUID = input.SrUUID;
        // Symptoms is mapped one item at a time into an ObservableHashSet. When the DTO has no
        // Symptoms array, the entity's set stays null rather than empty.
        output.Symptoms = input.Symptoms?.Map<AssetIssueSymptom>(mapper).ToObservableHashSet();
        output.Tag = input.Tag;
        // Uuid is copied here in addition to whatever EntityWithIdMapper has already set.
        output.Uuid = input.Uuid;
        output.Wt = mapper.Map<WT>(input.Wt);
        output.WtClosed = input.WtClosed;
        output.WtPurgedDate = input.WtPurgedDate;
        output.WtUUID = input.WtUUID;
        return output;
    }
    /// <summary>
    /// The reverse direction mirrors the overload above member for member. Each navigation object
    /// is mapped to its _DTO type and the Symptoms set is turned into an array.
    /// </summary>
    internal static AssetIssue_DTO Map(AssetIssue input, AssetIssue_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Asset = mapper.Map<Asset_DTO>(input.Asset);
        output.AssetModel = mapper.Map<AssetModel_DTO>(input.AssetModel);
        output.AssetModelManufacturer = mapper.Map<Organization_DTO>(input.AssetModelManufacturer);
        output.AssetModelManufacturerPurgedDate = input.AssetModelManufacturerPurgedDate;
        output.AssetModelManufacturerUUID = input.AssetModelManufacturerUUID;
        output.AssetModelPurgedDate = input.AssetModelPurgedDate;
        output.AssetModelUUID = input.AssetModelUUID;
        output.AssetOwner = mapper.Map<Organization_DTO>(input.AssetOwner);
        output.AssetOwnerPurgedDate = input.AssetOwnerPurgedDate;
        output.AssetOwnerUUID = input.AssetOwnerUUID;
        output.AssetPurgedDate = input.AssetPurgedDate;
        output.AssetType = mapper.Map<AssetType_DTO>(input.AssetType);
        output.AssetTypePurgedDate = input.AssetTypePurgedDate;
        output.AssetTypeUUID = input.AssetTypeUUID;
        output.AssetUUID = input.AssetUUID;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.Deployed = input.Deployed;
        output.Description = input.Description;
        output.Device = mapper.Map<Device_DTO>(input.Device);
        output.DeviceIssue = mapper.Map<DeviceIssue_DTO>(input.DeviceIssue);
        output.DeviceIssuePurgedDate = input.DeviceIssuePurgedDate;
        output.DeviceIssueUUID = input.DeviceIssueUUID;
        output.DevicePurgedDate = input.DevicePurgedDate;
        output.DeviceType = mapper.Map<DeviceType_DTO>(input.DeviceType);
        output.DeviceTypePurgedDate = input.DeviceTypePurgedDate;
        output.DeviceTypeUUID = input.DeviceTypeUUID;
        output.DeviceUUID = input.DeviceUUID;
        output.DowntimeEnd = input.DowntimeEnd;
        output.DowntimeMinutes = input.DowntimeMinutes;
        output.DowntimeStart = input.DowntimeStart;
        output.IssueTimeOccurred = input.IssueTimeOccurred;
        output.IssueTimeRestored = input.IssueTimeRestored;
        output.Location = mapper.Map<Location_DTO>(input.Location);
        output.LocationPurgedDate = input.LocationPurgedDate;
        output.LocationUUID = input.LocationUUID;
        output.Log = mapper.Map<AssetIssueJobLog_DTO>(input.Log);
        output.LogPurgedDate = input.LogPurgedDate;
        output.LogUUID = input.LogUUID;
        output.Name = input.Name;
        output.ProblemCause = mapper.Map<ProblemCause_DTO>(input.ProblemCause);
        output.ProblemCausePurgedDate = input.ProblemCausePurgedDate;
        output.ProblemCauseUUID = input.ProblemCauseUUID;
        output.Removed = input.Removed;
        output.Resolution = mapper.Map<Resolution_DTO>(input.Resolution);
        output.ResolutionPurgedDate = input.ResolutionPurgedDate;
        output.ResolutionType = input.ResolutionType;
        output.ResolutionUUID = input.ResolutionUUID;
        output.SerialNum = input.SerialNum;
        output.ServiceTimeMinutes = input.ServiceTimeMinutes;
        output.Sr = mapper.Map<SR_DTO>(input.Sr);
        output.SrClosed = input.SrClosed;
        output.SrContract = mapper.Map<Contract_DTO>(input.SrContract);
        output.SrContractPurgedDate = input.SrContractPurgedDate;
        output.SrContractUUID = input.SrContractUUID;
        output.SrPurgedDate = input.SrPurgedDate;
        output.SrReportedOn = input.SrReportedOn;
        output.SrUUID = input.SrUUID;
        // A null Symptoms set stays null on the DTO, and array order follows the set's enumeration
        // order.
        output.Symptoms = input.Symptoms?.Map<AssetIssueSymptom_DTO>(mapper).ToArray();
        output.Tag = input.Tag;
        output.Uuid = input.Uuid;
        output.Wt = mapper.Map<WT_DTO>(input.Wt);
        output.WtClosed = input.WtClosed;
        output.WtPurgedDate = input.WtPurgedDate;
        output.WtUUID = input.WtUUID;
        return output;
    }
}
