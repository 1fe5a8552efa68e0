using System;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities {

    /// <summary>
    /// Represents an entity to track and manage time metrics related to benchmarks,
    /// such as first response time or restoration time, within the IMMS framework.
    /// </summary>
    /// <remarks>
    /// The `BenchmarkTime` class is designed to store timing information for service-related benchmarks,
    /// including calendar and work-time metrics, SLA (Service Level Agreement) compliance, and past-due or at-risk notifications.
    /// It supports entity configuration with Entity Framework Core, ensuring proper mapping, relationships, and indexing
    /// for database operations.
    /// </remarks>
    public class BenchmarkTime : EntityWithId, IHasUUID, IEntityTypeConfiguration<BenchmarkTime> {
        private bool? atRiskNotified;
        private int? calendarMilestone;
        private SLACompliance? compliance;
        private int? milestone;
        private DateTime? milestoneDate;
        private int? netCalendarTime;
        private int? netWorkTime;
        private bool? pastDueNotified;
        private SR sr;
        private SLAStatus? status;
        private DateTime? targetDate;
        private long? timerFirstStart;
        private long? timerStart;
        private int? totalCalendarTime;
        private int? totalWorkTime;
        private MetricType? type;
        private string uuid;

        /// <summary>
        /// Notified flag for at-risk measurement.
        /// </summary>
        public bool? AtRiskNotified
        {
            get => atRiskNotified;
            set => SetProperty(ref atRiskNotified, value, "AtRiskNotified");
        }

        /// <summary>
        /// Iteration of milestone that is calendar based rather than work-time based.
        /// <para>
        /// This is a sequence as some milestones require multiple iterations.
        /// </para>
        /// </summary>
        public int? CalendarMilestone {
            get => calendarMilestone;
            set => SetProperty(ref calendarMilestone, value, "CalendarMilestone");
        }

        /// <summary>
        /// Describes compliance with SLA.
        /// </summary>
        public SLACompliance? Compliance {
            get => compliance;
            set => SetProperty(ref compliance, value, "Compliance");
        }

        /// <summary>
        /// Milestone (for track-able measurements).
        /// </summary>
        public int? Milestone {
            get => milestone;
            set => SetProperty(ref milestone, value, "Milestone");
        }

        /// <summary>
        /// Date that milestone was achieved, if recorded.
        /// </summary>
        public DateTime? MilestoneDate {
            get => milestoneDate;
            set => SetProperty(ref milestoneDate, value, "MilestoneDate");
        }

        /// <summary>
        /// Clocked, or after subtracting on-hold time.
        /// </summary>
        public int? NetCalendarTime {
            get => netCalendarTime;
            set => SetProperty(ref netCalendarTime, value, "NetCalendarTime");
        }

        /// <summary>
        /// Clocked work-time, or after subtracting on-hold time.
        /// </summary>
        public int? NetWorkTime {
            get => netWorkTime;
            set => SetProperty(ref netWorkTime, value, "NetWorkTime");
        }

        /// <summary>
        /// Notified flag for past-due measurements.
        /// </summary>
        public bool? PastDueNotified {
            get => pastDueNotified;
            set => SetProperty(ref pastDueNotified, value, "PastDueNotified");
        }

        /// <summary>
        /// Gets or sets the unique identifier for a service request.
        /// </summary>
        public long? SrId { get; set; }

        /// <summary>
        /// Setting this navigation and setting SrId are separate; the foreign key follows the
        /// navigation once Entity Framework fixes up the relationship.
        /// </summary>
        public SR Sr
        {
            get => sr;
            set => SetProperty(ref sr, value, "Sr");
        }

        public SLAStatus? Status
        {
            get => status;
            set => SetProperty(ref status, value, "Status");
        }

        /// <summary>
        /// Date that benchmark target must be met.
        /// </summary>
        public DateTime? TargetDate
        {
            get => targetDate;
            set => SetProperty(ref targetDate, value, "TargetDate");
        }

        /// <summary>
        /// First timer start value since last start-stop.
        /// </summary>
        public long? TimerFirstStart
        {
            get => timerFirstStart;
            set => SetProperty(ref timerFirstStart, value, "TimerFirstStart");
        }

        /// <summary>
        /// Marks time of last timer start.
        /// </summary>
        public long? TimerStart
        {
            get => timerStart;
            set => SetProperty(ref timerStart, value, "TimerStart");
        }

        /// <summary>
        /// Total calendar time spent on specific milestone.
        /// </summary>
        public int? TotalCalendarTime
        {
            get => totalCalendarTime;
            set => SetProperty(ref totalCalendarTime, value, "TotalCalendarTime");
        }

        /// <summary>
        /// Total work time spent on specific milestone.
        /// </summary>
        public int? TotalWorkTime
        {
            get => totalWorkTime;
            set => SetProperty(ref totalWorkTime, value, "TotalWorkTime");
        }

        /// <summary>
        /// Benchmark time type.
        /// </summary>
        public MetricType? Type
        {
            get => type;
            set => SetProperty(ref type, value, "Type");
        }

        [System.ComponentModel.DataAnnotations.MaxLength(36)]
        public string Uuid
        {
            get => uuid;
            set => SetProperty(ref uuid, value, "Uuid");
        }

        /// <summary>
        /// Configures the entity's properties, relationships, and constraints for the `BenchmarkTime` entity.
        /// </summary>
        /// <param name="entity">The entity type builder used to configure the `BenchmarkTime` entity.</param>
        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<BenchmarkTime> entity) {
            // Base configuration runs first so the mappings below add to, rather than replace, the
            // shared setup for identity and common columns.
            this.Configure<BenchmarkTime>(entity);
            // Enums are stored as their names, so renaming an SLACompliance member changes what is
            // written and breaks reading rows saved under the old name; reordering members is
            // harmless.
            entity.Property(x => x.Compliance).HasConversion<string>();
            entity.Property(x => x.Status).HasConversion<string>();
            entity.Property(x => x.Type).HasConversion<string>();

            // Deleting the service request leaves this row behind with a null SrId rather than
            // deleting it, so queries must allow for orphaned timing rows.
            entity.HasOne(x => x.Sr).WithMany(x => x.BenchmarkTimes).HasForeignKey(x => x.SrId).OnDelete(DeleteBehavior.SetNull);
            // Uuid is unique and capped at 36 characters, the length of a hyphenated GUID string.
            entity.HasIndex(x => x.Uuid).IsUnique();
            // At most one row per service request and metric type; a second insert of the same
            // pair fails at the database. Rows with a null SrId still count toward this index, so
            // whether several orphans of one type may coexist depends on how the database treats
            // nulls in unique indexes.
            entity.HasIndex(x => new { x.SrId, x.Type }).IsUnique();
        }
    }
}
