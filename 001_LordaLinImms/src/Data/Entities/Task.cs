/*
 * Maps a task record for EF Core. It holds scheduling, progress, completion and audit values, plus
 * optional links to users, a work form, its data and image, a status reason, a task set and a task
 * template. Each mutable value is a private field whose setter goes through the inherited
 * SetProperty, and each relation pairs a nullable id with a navigation. Configure defines the
 * table shape: a string discriminator, enums stored as text, delete rules and a unique Uuid index.
 * The computed members at the end read the navigations, so ResolveName, HasCustomFields and
 * GetFormType only see TaskTemplate, Form and FormData when those have been loaded.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.Json.Nodes;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Inside this namespace the name Task takes precedence over any imported Task type, so
    /// asynchronous code here has to write System.Threading.Tasks.Task in full.
    /// </summary>
    public class Task : EntityWithId, IHasUUID, INamed, IDescribed, IColored, IHasLastModified, IDataMapperEntity, IEntityTypeConfiguration<Task>
    {
        private bool allowOverride;
        public bool AllowOverride
        {
            get => allowOverride;
            set => SetProperty(ref allowOverride, value);
        }

        private int calendarDurationDays;
        public int CalendarDurationDays
        {
            get => calendarDurationDays;
            set => SetProperty(ref calendarDurationDays, value);
        }

        private int? color;
        public int? Color
        {
            get => color;
            set => SetProperty(ref color, value);
        }

        private DateTime? completed;
        public DateTime? Completed
        {
            get => completed;
            set => SetProperty(ref completed, value);
        }

        /// <summary>
        /// Each nullable *Id property is the foreign key that Configure binds to the navigation
        /// beside it. Unlike the navigations, these are plain auto-properties that do not go
        /// through SetProperty.
        /// </summary>
        public long? CompletedById { get; set; }

        private User completedBy;
        public User CompletedBy
        {
            get => completedBy;
            set => SetProperty(ref completedBy, value);
        }

        private DateTime? created;
        public DateTime? Created
        {
            get => created;
            set => SetProperty(ref created, value);
        }

        public long? CreatedById { get; set; }

        private User createdBy;
        public User CreatedBy
        {
            get => createdBy;
            set => SetProperty(ref createdBy, value);
        }

        private string description;

        /// <summary>
        /// MaxLength(8000) sets this column's maximum length in the EF Core model.
        /// </summary>
        [MaxLength(8000)]
        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        private DateTime? dueDate;
        public DateTime? DueDate
        {
            get => dueDate;
            set => SetProperty(ref dueDate, value);
        }

        private int estimatedMinutes;
        public int EstimatedMinutes
        {
            get => estimatedMinutes;
            set => SetProperty(ref estimatedMinutes, value);
        }

        private string externalNumber;
        public string ExternalNumber
        {
            get => externalNumber;
            set => SetProperty(ref externalNumber, value);
        }

        private DateTime? firstProgress;
        public DateTime? FirstProgress
        {
            get => firstProgress;
            set => SetProperty(ref firstProgress, value);
        }

        public long? FormId { get; set; }

        private WorkForm form;
        public WorkForm Form
        {
            get => form;
            set => SetProperty(ref form, value);
        }

        public long? FormDataId { get; set; }

        private WorkFormData formData;
        public WorkFormData FormData
        {
            get => formData;
            set => SetProperty(ref formData, value);
        }

        public long? FormImageId { get; set; }

        private WorkFormImage formImage;
        public WorkFormImage FormImage
        {
            get => formImage;
            set => SetProperty(ref formImage, value);
        }

        public long? LastCompletionUpdateId { get; set; }

        private TaskUpdate lastCompletionUpdate;
        public TaskUpdate LastCompletionUpdate
        {
            get => lastCompletionUpdate;
            set => SetProperty(ref lastCompletionUpdate, value);
        }

        private DateTime? lastModified;
        public DateTime? LastModified
        {
            get => lastModified;
            set => SetProperty(ref lastModified, value);
        }

        private bool moved;
        public bool Moved
        {
            get => moved;
            set => SetProperty(ref moved, value);
        }

        private string name;
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        /// <summary>
        /// Falls back in order: Name, then the template's name, then AppResources.NotAvailable.
        /// Only null falls through, so an empty Name is returned as is rather than replaced by the
        /// template name.
        /// </summary>
        public string ResolveName => Name ?? TaskTemplate?.Name ?? AppResources.NotAvailable;

        private bool optional;
        public bool Optional
        {
            get => optional;
            set => SetProperty(ref optional, value);
        }

        private int orderNum;
        public int OrderNum
        {
            get => orderNum;
            set => SetProperty(ref orderNum, value);
        }

        private bool orphaned;
        public bool Orphaned
        {
            get => orphaned;
            set => SetProperty(ref orphaned, value);
        }

        private DateTime? plannedStart;
        public DateTime? PlannedStart
        {
            get => plannedStart;
            set => SetProperty(ref plannedStart, value);
        }

        private int? pageNum;
        public int? PageNum
        {
            get => pageNum;
            set => SetProperty(ref pageNum, value);
        }

        private int? progress;
        public int? Progress
        {
            get => progress;
            set => SetProperty(ref progress, value);
        }

        private bool repeating;
        public bool Repeating
        {
            get => repeating;
            set => SetProperty(ref repeating, value);
        }

        private TaskStatus? status;
        public TaskStatus? Status
        {
            get => status;
            set => SetProperty(ref status, value);
        }

        public long? StatusReasonId { get; set; }

        private TaskStatusReason statusReason;
        public TaskStatusReason StatusReason
        {
            get => statusReason;
            set => SetProperty(ref statusReason, value);
        }

        public long? TaskSetId { get; set; }

        private TaskSet taskSet;
        public TaskSet TaskSet
        {
            get => taskSet;
            set => SetProperty(ref taskSet, value);
        }

        public long? TaskTemplateId { get; set; }

        private TaskTemplate taskTemplate;
        public TaskTemplate TaskTemplate
        {
            get => taskTemplate;
            set => SetProperty(ref taskTemplate, value);
        }

        private int timesCompleted;
        public int TimesCompleted
        {
            get => timesCompleted;
            set => SetProperty(ref timesCompleted, value);
        }

        private MeasureUnit? unitOfMeasure;
        public MeasureUnit? UnitOfMeasure
        {
            get => unitOfMeasure;
            set => SetProperty(ref unitOfMeasure, value);
        }

        private double? unitsEstimate;
        public double? UnitsEstimate
        {
            get => unitsEstimate;
            set => SetProperty(ref unitsEstimate, value);
        }

        private DateTime? updated;
        public DateTime? Updated
        {
            get => updated;
            set => SetProperty(ref updated, value);
        }

        public long? UpdatedById { get; set; }

        private User updatedBy;
        public User UpdatedBy
        {
            get => updatedBy;
            set => SetProperty(ref updatedBy, value);
        }

        private string uuid;

        /// <summary>
        /// 36 characters fits a hyphenated GUID string (32 hex digits plus 4 hyphens). Configure
        /// also puts a unique index on this column, so saving a second task with the same value
        /// fails in the database.
        /// </summary>
        [MaxLength(36)]
        public string Uuid
        {
            get => uuid;
            set => SetProperty(ref uuid, value);

        }

        private int workDurationMinutes;

        public int WorkDurationMinutes
        {
            get => workDurationMinutes;
            set => SetProperty(ref workDurationMinutes, value);
        }

        /// <summary>
        /// Lets generic DataEntity queries eager-load this task's Form and FormData. The query is
        /// cast to Task, and the returned Task query is handed back as
        /// IQueryable&lt;DataEntity&gt;. TaskTemplate, FormImage and the other navigations are not
        /// included here.
        /// </summary>
        IQueryable<DataEntity> IDataMapperEntity.IncludeReferences(IQueryable<DataEntity> q)
        {
            return q.Cast<Task>()
                .Include(it => it.Form)
                .Include(it => it.FormData);
        }

        /// <summary>
        /// The base configuration runs first, and the task-specific rules are layered on top of it.
        /// </summary>
        public void Configure(EntityTypeBuilder<Task> entity)
        {
            base.Configure(entity);
            // A string discriminator column (named by DataEntity.DiscriminatorColumn) lets types
            // derived from Task share this entity's table. The index speeds up the type filter EF
            // Core adds to queries.
            entity.HasDiscriminator<string>(DataEntity.DiscriminatorColumn);
            entity.HasIndex(DataEntity.DiscriminatorColumn);
            // Status and UnitOfMeasure are stored as their enum member names, not numbers.
            // Renaming a member stops existing rows from mapping, while reordering members is
            // harmless.
            entity.Property(p => p.Status)
                .HasConversion<string>();
            entity.Property(p => p.UnitOfMeasure)
                .HasConversion<string>();
            // SetNull on the user, form, form data, image, completion update and status reason
            // links means deleting the referenced row clears the task's id and keeps the task.
            entity.HasOne(p => p.CompletedBy)
                .WithMany()
                .HasForeignKey(p => p.CompletedById)
                .OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.CreatedBy)
                .WithMany()
                .HasForeignKey(p => p.CreatedById)
                .OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.Form)
                .WithMany()
                .HasForeignKey(p => p.FormId)
                .OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.FormData)
                .WithMany()
                .HasForeignKey(p => p.FormDataId)
                .OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.FormImage)
                .WithMany()
                .HasForeignKey(p => p.FormImageId)
                .OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.LastCompletionUpdate)
                .WithMany()
                .HasForeignKey(p => p.LastCompletionUpdateId)
                .OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(p => p.StatusReason)
                .WithMany()
                .HasForeignKey(p => p.StatusReasonId)
                .OnDelete(DeleteBehavior.SetNull);
            // Cascade here means deleting a task set, or a task template below, deletes every task
            // that belongs to it.
            entity.HasOne(p => p.TaskSet)
                .WithMany(p => p.Tasks)
                .HasForeignKey(p => p.TaskSetId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(p => p.TaskTemplate)
                .WithMany(p => p.TaskInstances)
                .HasForeignKey(p => p.TaskTemplateId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(p => p.UpdatedBy)
                .WithMany()
                .HasForeignKey(p => p.UpdatedById)
                .OnDelete(DeleteBehavior.SetNull);
            entity.HasIndex(p => p.Uuid)
                .IsUnique();
        }

        public bool HasCustomFields()
        {
            // True only when a template is attached and its EavIncludes is non-null and has at
            // least one entry. An unloaded template therefore reads as no custom fields.
            return TaskTemplate?.EavIncludes != null && TaskTemplate.EavIncludes.Count != 0;
        }

        public bool HasEditableCustomFields()
        {
            // Requires at least one include whose Behavior is Required or Optional. Includes with
            // any other behavior do not make the fields editable.
            return HasCustomFields() && TaskTemplate.EavIncludes.Any(it => it.Behavior is 
                FieldBehavior.Required or 
                FieldBehavior.Optional);
        }

        /// <summary>
        /// Whether the task has been completed this cycle.
        /// </summary>
        public bool IsCompleted => Status.IsCompleted();

        /// <summary>
        /// Whether the task has been started.
        /// </summary>
        public bool IsStarted => Status.IsStarted();

        /// <summary>
        /// Whether the task is still available for work.
        /// </summary>
        public bool IsOpen => Status.IsOpen();

        /// <summary>
        /// Whether the task has been started but it hasn't been completed this cycle.
        /// </summary>
        public bool IsIncomplete => Status.IsIncomplete();

        /// <summary>
        /// Whether the task is editable.
        /// </summary>
        public bool IsEditable => Status.IsEditable();

        /// <summary>
        /// Like the Is* properties above, this passes the possibly-null Status to an extension
        /// method, so a task with no status still gets an answer from that method.
        /// </summary>
        public string StatusName => Status.GetStatusName();

        /// <summary>
        /// Returns the last completion update's text only while the task counts as completed and
        /// that text is non-empty. Otherwise it returns null, so stale text from an earlier cycle
        /// is hidden once the status leaves completed.
        /// </summary>
        public string CompletionDescription => IsCompleted && !string.IsNullOrEmpty(LastCompletionUpdate?.Description) 
            ? LastCompletionUpdate.Description : null;

        /// <summary>
        /// With no Form the result is None. Otherwise the runtime type of FormRevision picks the
        /// kind. A null revision, or any revision type not listed, also gives None.
        /// </summary>
        public WorkFormType GetFormType() => !HasForm ? WorkFormType.None : FormRevision switch
        {
            WorkFormPDFRevision  => WorkFormType.Pdf,
            WorkFormNativeRevision => WorkFormType.Native,
            WorkFormPowerDBRevision => WorkFormType.PowerDb,
            _ => WorkFormType.None
        };

        public bool HasForm => Form != null;
        /// <summary>
        /// Once started, the revision attached to FormData wins and Form.Current is only a
        /// fallback. Before that, Form.Current is always used. For example, a started task whose
        /// FormData has revision 3 while the form's current revision is 5 resolves to revision 3.
        /// </summary>
        public WorkFormRevision FormRevision => IsStarted ? FormData?.Revision ?? Form?.Current : Form?.Current;
    }
}
