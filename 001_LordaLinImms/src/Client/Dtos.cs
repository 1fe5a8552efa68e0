/*
 * Defines the request and response shapes exchanged as JSON, with each property bound to a
 * camelCase wire name through JsonPropertyName. Nullable reference and value properties stay null
 * when a field is unset. Activity_DTO and ActivityCategory_DTO extend EntityWithId_DTO and
 * override ClassCode with a fixed per-type literal. The _PDTO and _PIDTO types carry flatter data:
 * related entities appear as Generic_PDTO references and category types as strings. ActivityCreate
 * and ActivityEdit add no members; they only bind the generic edit action to Activity_DTO.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Every property is virtual, so a derived config can override any of them; the class holds
    /// data only and has no logic.
    /// </summary>
    public abstract class AbstractOpenWorkConfig
    {
        /// <summary>
        /// Held as a set, so a value added twice is kept once before serialization.
        /// </summary>
        [JsonPropertyName("metaLastModified")]
        public virtual ISet<string>? MetaLastModified { get; set; }

        [JsonPropertyName("skipDependencies")]
        public virtual bool SkipDependencies { get; set; }

        /// <summary>
        /// A plain number rather than a DateTime, unlike the date fields on the activity DTOs; null
        /// when no lower bound is given.
        /// </summary>
        [JsonPropertyName("updatedAfter")]
        public virtual long? UpdatedAfter { get; set; }

        [JsonPropertyName("userIds")]
        public virtual ISet<long>? UserIds { get; set; }
    }

    public class AccDrawing_PIDTO
    {
        [JsonPropertyName("modelName")]
        public string? ModelName { get; set; }

        [JsonPropertyName("projectId")]
        public string? ProjectId { get; set; }

        [JsonPropertyName("projectName")]
        public string? ProjectName { get; set; }
    }

    /// <summary>
    /// Satisfies ICanBeDisabled through Disabled and IHasUUID through Uuid; other entities are
    /// nested as full DTOs, not references.
    /// </summary>
    public class Activity_DTO : EntityWithId_DTO, ICanBeDisabled, IHasUUID
    {
        [JsonPropertyName("assignee")]
        public User_DTO? Assignee { get; set; }

        [JsonPropertyName("billableLabor")]
        public BillableLabor_DTO? BillableLabor { get; set; }

        [JsonPropertyName("category")]
        public ActivityCategory_DTO? Category { get; set; }

        [JsonPropertyName("contract")]
        public Contract_DTO? Contract { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        /// <summary>
        /// Non-nullable, so it defaults to false and always has a value, even when the JSON omits
        /// it.
        /// </summary>
        [JsonPropertyName("disabled")]
        public System.Boolean Disabled { get; set; }

        [JsonPropertyName("duration")]
        public int? Duration { get; set; }

        [JsonPropertyName("endDate")]
        public DateTime? EndDate { get; set; }

        [JsonPropertyName("integrationError")]
        public string? IntegrationError { get; set; }

        [JsonPropertyName("integrationResult")]
        public ActivityIntegrationResult? IntegrationResult { get; set; }

        [JsonPropertyName("mileage")]
        public int? Mileage { get; set; }

        [JsonPropertyName("sr")]
        public SR_DTO? Sr { get; set; }

        [JsonPropertyName("startDate")]
        public DateTime? StartDate { get; set; }

        [JsonPropertyName("task")]
        public ImmsTask_DTO? Task { get; set; }

        [JsonPropertyName("update")]
        public ImmsEntityUpdate_DTO? Update { get; set; }

        [JsonPropertyName("uuid")]
        public string? Uuid { get; set; }

        [JsonPropertyName("wt")]
        public WT_DTO? Wt { get; set; }

        /// <summary>
        /// Every new instance starts with this fixed literal; the public setter lets a deserialized
        /// payload replace it.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "5505ec8a1b3e2b4978a9575a38b69bd9";
    }

    /// <summary>
    /// Related entities are Generic_PDTO references here, and the category type is a string, where
    /// ActivityCategory_DTO uses the ActivityCategoryType type.
    /// </summary>
    public class Activity_PDTO : GenericDescribed_PDTO
    {
        [JsonPropertyName("activityCategory")]
        public Generic_PDTO? ActivityCategory { get; set; }

        [JsonPropertyName("activityCategoryType")]
        public string? ActivityCategoryType { get; set; }

        [JsonPropertyName("assignee")]
        public User_PDTO? Assignee { get; set; }

        [JsonPropertyName("contract")]
        public Generic_PDTO? Contract { get; set; }

        [JsonPropertyName("device")]
        public Generic_PDTO? Device { get; set; }

        [JsonPropertyName("duration")]
        public int? Duration { get; set; }

        [JsonPropertyName("endDate")]
        public DateTime? EndDate { get; set; }

        [JsonPropertyName("location")]
        public Generic_PDTO? Location { get; set; }

        [JsonPropertyName("sr")]
        public Generic_PDTO? Sr { get; set; }

        [JsonPropertyName("startDate")]
        public DateTime? StartDate { get; set; }

        [JsonPropertyName("task")]
        public Generic_PDTO? Task { get; set; }

        [JsonPropertyName("wt")]
        public Generic_PDTO? Wt { get; set; }
    }

    /// <summary>
    /// Implements its interfaces through Disabled, Description, LastModified and Name.
    /// </summary>
    public class ActivityCategory_DTO : EntityWithId_DTO, ICanBeDisabled, IDescribed, IHasLastModified, INamed
    {
        [JsonPropertyName("billable")]
        public System.Boolean Billable { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("disabled")]
        public System.Boolean Disabled { get; set; }

        [JsonPropertyName("lastModified")]
        public DateTime? LastModified { get; set; }

        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("type")]
        public ActivityCategoryType? Type { get; set; }

        [JsonPropertyName("withoutSRWT")]
        public System.Boolean WithoutSRWT { get; set; }

        /// <summary>
        /// Same pattern as Activity_DTO: a fixed literal default for this type that deserialization
        /// can overwrite.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "09e41c385b37916f27a785399e5f2242";
    }

    /// <summary>
    /// Empty; it shares everything with ActivityEdit and differs only by type.
    /// </summary>
    public class ActivityCreate : ActivityEdit
    {
    }

    public class ActivityEdit : EntityEditAction<Activity_DTO>
    {
    }

    /// <summary>
    /// Inherits its paging fields from PublishPaging_PIDTO; each collection narrows the result set,
    /// and null leaves that filter unset.
    /// </summary>
    public class ActivityFilters_PIDTO : PublishPaging_PIDTO
    {
        [JsonPropertyName("activityCategories")]
        public ICollection<string>? ActivityCategories { get; set; }

        [JsonPropertyName("activityCategoryTypes")]
        public ICollection<string>? ActivityCategoryTypes { get; set; }

        [JsonPropertyName("assigneeIds")]
        public ICollection<long>? AssigneeIds { get; set; }

        [JsonPropertyName("caseIds")]
        public ICollection<long>? CaseIds { get; set; }

        [JsonPropertyName("contractIds")]
        public ICollection<long>? ContractIds { get; set; }

        /// <summary>
        /// CreatedAfter and CreatedBefore are plain numbers, not DateTime values, like UpdatedAfter
        /// in the open-work config.
        /// </summary>
        [JsonPropertyName("createdAfter")]
        public long? CreatedAfter { get; set; }

        [JsonPropertyName("createdBefore")]
        public long? CreatedBefore { get; set; }

        [JsonPropertyName("taskIds")]
        public ICollection<long>? TaskIds { get; set; }
    }
}
