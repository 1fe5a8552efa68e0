/*
 * Describes the SR entity to EF Core's runtime model without building it by convention at startup.
 * Create adds SR to a RuntimeModel with its 60 scalar properties, a primary key on Id and 29
 * indexes. Each CreateForeignKeyN method links one nullable SR column to the Id key of a principal
 * entity type and attaches the navigation properties for that relationship. CreateAnnotations maps
 * SR to the relational table SR. The class holds no state of its own; everything lives in the
 * RuntimeModel and RuntimeEntityType objects passed in, so Create must run for SR and for every
 * principal type before any CreateForeignKeyN that looks their properties and keys up by name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;

namespace LordaLin.Imms.CompiledModel {
    /// <summary>
    /// Marks the class as EF Core internal API, so EF Core's analyzer reports a warning when
    /// ordinary application code refers to it.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class SREntityType
    {
        /// <summary>
        /// Registers SR with the model and returns its RuntimeEntityType, which the
        /// CreateForeignKeyN methods and CreateAnnotations then receive. baseEntityType defaults to
        /// null, which makes SR a root type with no inherited EF mapping, even though some CLR
        /// members come from DataEntity. Each property below is created once and kept in a local so
        /// that the key and indexes at the end can refer to the same RuntimeProperty objects.
        /// Calling Create twice on one model tries to add the same entity type name twice.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The count arguments size the entity type's internal collections up front. This
            // method itself adds 60 properties, one key and 29 unnamed indexes, and the class
            // defines 24 foreign keys, which match the stated counts, so keep them in step when
            // members are added or removed here. The change-tracking strategy makes EF Core rely
            // on SR raising INotifyPropertyChanging and INotifyPropertyChanged events instead of
            // snapshot comparison, while still recording original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SR",
                typeof(SR),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 60,
                navigationCount: 51,
                foreignKeyCount: 24,
                unnamedIndexCount: 29,
                keyCount: 1);

            // Id and its field are looked up on DataEntity, not SR, because DeclaredOnly only
            // finds members declared on the exact type queried. OnAdd means the store produces the
            // value on insert; the sentinel 0L tells EF Core that an Id of 0 means unset, so a new
            // SR with Id 0 gets a generated key, while a nonzero Id is sent as given. Throw means
            // changing Id after the row is saved raises an exception.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Each DateTime? property in this type is read and written through a new
            // DateTimeValueConverter instance, so its stored form is whatever that converter
            // produces, not the raw DateTime. Reflection uses the explicit field actualStart, so
            // EF Core can set the value without going through the property setter.
            var actualStart = runtimeEntityType.AddProperty(
                "ActualStart",
                typeof(DateTime?),
                propertyInfo: typeof(SR).GetProperty("ActualStart", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("actualStart", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // Properties with a hand-named field such as allTasks let EF Core write that field
            // directly. Renaming the field in SR without updating the string here makes GetField
            // return null for it.
            var allTasks = runtimeEntityType.AddProperty(
                "AllTasks",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("AllTasks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("allTasks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // Foreign-key columns such as BudgetId are auto-properties, so the field name is the
            // backing-field form <BudgetId>k__BackingField. BudgetId is nullable, which lets an SR
            // exist without a budget; CreateForeignKey1 wires it to the budget's Id, and the first
            // index in Create covers it.
            var budgetId = runtimeEntityType.AddProperty(
                "BudgetId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("BudgetId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<BudgetId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // CategoryId is nullable, yet its relationship in CreateForeignKey2 uses cascade
            // delete: an SR with no category is allowed, but deleting a category that an SR points
            // to deletes that SR as well.
            var categoryId = runtimeEntityType.AddProperty(
                "CategoryId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("CategoryId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<CategoryId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var causeId = runtimeEntityType.AddProperty(
                "CauseId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("CauseId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<CauseId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // Closed, like the other date columns, has no index here; only Created and
            // OccurrenceDate get date indexes.
            var closed = runtimeEntityType.AddProperty(
                "Closed",
                typeof(DateTime?),
                propertyInfo: typeof(SR).GetProperty("Closed", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("closed", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var completedTasks = runtimeEntityType.AddProperty(
                "CompletedTasks",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("CompletedTasks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("completedTasks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var completedTasksPercent = runtimeEntityType.AddProperty(
                "CompletedTasksPercent",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("CompletedTasksPercent", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("completedTasksPercent", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var completedTimePercent = runtimeEntityType.AddProperty(
                "CompletedTimePercent",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("CompletedTimePercent", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("completedTimePercent", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("ContractId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<ContractId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var cpi = runtimeEntityType.AddProperty(
                "Cpi",
                typeof(double?),
                propertyInfo: typeof(SR).GetProperty("Cpi", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("cpi", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // Created is one of the few non-key columns with its own index (indexCreated below),
            // so filters or sorts on Created can use it.
            var created = runtimeEntityType.AddProperty(
                "Created",
                typeof(DateTime?),
                propertyInfo: typeof(SR).GetProperty("Created", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("created", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var createdById = runtimeEntityType.AddProperty(
                "CreatedById",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("CreatedById", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<CreatedById>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // CreatedFromFieldId has two indexes: its own single-column index and the second
            // position of the composite index on (CreatedFromTaskId, CreatedFromFieldId).
            var createdFromFieldId = runtimeEntityType.AddProperty(
                "CreatedFromFieldId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("CreatedFromFieldId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<CreatedFromFieldId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // CreatedFromTaskId has no single-column index; lookups by it alone rely on its being
            // the leading column of the composite index created last in Create.
            var createdFromTaskId = runtimeEntityType.AddProperty(
                "CreatedFromTaskId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("CreatedFromTaskId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<CreatedFromTaskId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // maxLength sets the largest string the model allows for Description, 32000
            // characters; a relational provider uses it to choose the column type and size.
            var description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(SR).GetProperty("Description", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("description", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                maxLength: 32000);

            var deviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("DeviceId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<DeviceId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var drawingPinId = runtimeEntityType.AddProperty(
                "DrawingPinId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("DrawingPinId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<DrawingPinId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var dueDate = runtimeEntityType.AddProperty(
                "DueDate",
                typeof(DateTime?),
                propertyInfo: typeof(SR).GetProperty("DueDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("dueDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // DueDateAutoAssigned is a non-nullable bool. Its sentinel false is the value EF Core
            // treats as unset, so a new SR with false is handled as not having a value of its own
            // when a store default applies.
            var dueDateAutoAssigned = runtimeEntityType.AddProperty(
                "DueDateAutoAssigned",
                typeof(bool),
                propertyInfo: typeof(SR).GetProperty("DueDateAutoAssigned", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("dueDateAutoAssigned", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                sentinel: false);

            // EarnedMinutes, EstimatedMinutes and RemainingMinutes are int? and may be null,
            // unlike the int totals further down, which always hold a value.
            var earnedMinutes = runtimeEntityType.AddProperty(
                "EarnedMinutes",
                typeof(int?),
                propertyInfo: typeof(SR).GetProperty("EarnedMinutes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("earnedMinutes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var estimateFileId = runtimeEntityType.AddProperty(
                "EstimateFileId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("EstimateFileId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<EstimateFileId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var estimatedMinutes = runtimeEntityType.AddProperty(
                "EstimatedMinutes",
                typeof(int?),
                propertyInfo: typeof(SR).GetProperty("EstimatedMinutes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("estimatedMinutes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var externalNumber = runtimeEntityType.AddProperty(
                "ExternalNumber",
                typeof(string),
                propertyInfo: typeof(SR).GetProperty("ExternalNumber", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("externalNumber", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // GroupingEntityBuildId is a plain int with sentinel 0, so an SR that never sets it
            // carries 0 rather than null.
            var groupingEntityBuildId = runtimeEntityType.AddProperty(
                "GroupingEntityBuildId",
                typeof(int),
                propertyInfo: typeof(SR).GetProperty("GroupingEntityBuildId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("groupingEntityBuildId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                sentinel: 0);

            // InitialCauseId points to the same principal type as CauseId but through a separate
            // relationship in CreateForeignKey11, so the two values can differ.
            var initialCauseId = runtimeEntityType.AddProperty(
                "InitialCauseId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("InitialCauseId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<InitialCauseId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var jobNumberId = runtimeEntityType.AddProperty(
                "JobNumberId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("JobNumberId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<JobNumberId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var lastModified = runtimeEntityType.AddProperty(
                "LastModified",
                typeof(DateTime?),
                propertyInfo: typeof(SR).GetProperty("LastModified", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("lastModified", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var lastStateChange = runtimeEntityType.AddProperty(
                "LastStateChange",
                typeof(DateTime?),
                propertyInfo: typeof(SR).GetProperty("LastStateChange", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("lastStateChange", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // LastStateUpdateId backs a one-to-one relationship: both its index and its foreign
            // key in CreateForeignKey13 are unique, so two SRs cannot reference the same state
            // update record.
            var lastStateUpdateId = runtimeEntityType.AddProperty(
                "LastStateUpdateId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("LastStateUpdateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<LastStateUpdateId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var lastTaskCompleted = runtimeEntityType.AddProperty(
                "LastTaskCompleted",
                typeof(DateTime?),
                propertyInfo: typeof(SR).GetProperty("LastTaskCompleted", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("lastTaskCompleted", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // LastUpdateComment is capped at 8000 characters, a quarter of the Description limit.
            var lastUpdateComment = runtimeEntityType.AddProperty(
                "LastUpdateComment",
                typeof(string),
                propertyInfo: typeof(SR).GetProperty("LastUpdateComment", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("lastUpdateComment", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                maxLength: 8000);

            var lastUpdateId = runtimeEntityType.AddProperty(
                "LastUpdateId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("LastUpdateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<LastUpdateId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("LocationId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<LocationId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // Name is capped at 1000 characters and is nullable, so an SR may be saved without a
            // name.
            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(SR).GetProperty("Name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                maxLength: 1000);

            // NotPermittedAttributesWithValues has no maxLength, so its column size is left to the
            // provider's default for unbounded strings.
            var notPermittedAttributesWithValues = runtimeEntityType.AddProperty(
                "NotPermittedAttributesWithValues",
                typeof(string),
                propertyInfo: typeof(SR).GetProperty("NotPermittedAttributesWithValues", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("notPermittedAttributesWithValues", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // Number is a nullable string with no maxLength, and a unique index further down
            // enforces that no two SRs share a value.
            var number = runtimeEntityType.AddProperty(
                "Number",
                typeof(string),
                propertyInfo: typeof(SR).GetProperty("Number", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("number", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var occurrenceDate = runtimeEntityType.AddProperty(
                "OccurrenceDate",
                typeof(DateTime?),
                propertyInfo: typeof(SR).GetProperty("OccurrenceDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("occurrenceDate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            // providerPropertyType string means the nullable Client.Origin value is stored in the
            // database as a string rather than as its CLR type, so reading and writing go through
            // a conversion between the two.
            var origin = runtimeEntityType.AddProperty(
                "Origin",
                typeof(Client.Origin?),
                propertyInfo: typeof(SR).GetProperty("Origin", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("origin", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                providerPropertyType: typeof(string));

            // OverBudget is a non-nullable bool with sentinel false, handled the same way as
            // DueDateAutoAssigned.
            var overBudget = runtimeEntityType.AddProperty(
                "OverBudget",
                typeof(bool),
                propertyInfo: typeof(SR).GetProperty("OverBudget", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("overBudget", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                sentinel: false);

            var plannedStart = runtimeEntityType.AddProperty(
                "PlannedStart",
                typeof(DateTime?),
                propertyInfo: typeof(SR).GetProperty("PlannedStart", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("plannedStart", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var pmRuleId = runtimeEntityType.AddProperty(
                "PmRuleId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("PmRuleId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<PmRuleId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var priorityId = runtimeEntityType.AddProperty(
                "PriorityId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("PriorityId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<PriorityId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var remainingMinutes = runtimeEntityType.AddProperty(
                "RemainingMinutes",
                typeof(int?),
                propertyInfo: typeof(SR).GetProperty("RemainingMinutes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("remainingMinutes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var reportedOn = runtimeEntityType.AddProperty(
                "ReportedOn",
                typeof(DateTime?),
                propertyInfo: typeof(SR).GetProperty("ReportedOn", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("reportedOn", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var resolutionId = runtimeEntityType.AddProperty(
                "ResolutionId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("ResolutionId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<ResolutionId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // SourceRuleGroupingEntityId uses a hand-named field unlike the other Id columns, and
            // this class gives it no index and no foreign key, so the database does not check its
            // value against any table.
            var sourceRuleGroupingEntityId = runtimeEntityType.AddProperty(
                "SourceRuleGroupingEntityId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("SourceRuleGroupingEntityId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("sourceRuleGroupingEntityId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // SourceRuleId and SourceRuleLocationTypeId are both cascade-delete foreign keys,
            // wired in CreateForeignKey19 and CreateForeignKey20.
            var sourceRuleId = runtimeEntityType.AddProperty(
                "SourceRuleId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("SourceRuleId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<SourceRuleId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var sourceRuleLocationTypeId = runtimeEntityType.AddProperty(
                "SourceRuleLocationTypeId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("SourceRuleLocationTypeId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<SourceRuleLocationTypeId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var stateId = runtimeEntityType.AddProperty(
                "StateId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("StateId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<StateId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var stateReasonId = runtimeEntityType.AddProperty(
                "StateReasonId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("StateReasonId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<StateReasonId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // SyncId comes from DataEntity, so its reflection lookups target that type, as with
            // Id. A unique index in Create makes each non-null SyncId identify at most one SR.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // SyncStatus is a non-nullable DataSyncStatus declared on DataEntity. No sentinel is
            // passed here because it is set on the next line from a store value.
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));
            // The sentinel is given as the store-side value 0 and converted back through the
            // property's type mapping into a DataSyncStatus, so the unset marker is defined by its
            // stored form, not by a DataSyncStatus member chosen directly.
            syncStatus.SetSentinelFromProviderValue(0);

            // TotalActivityMinutes and TotalBillableLaborMinutes are non-nullable int with
            // sentinel 0, so unlike the nullable minute columns they read back as 0 when never
            // set.
            var totalActivityMinutes = runtimeEntityType.AddProperty(
                "TotalActivityMinutes",
                typeof(int),
                propertyInfo: typeof(SR).GetProperty("TotalActivityMinutes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("totalActivityMinutes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                sentinel: 0);

            var totalBillableLaborMinutes = runtimeEntityType.AddProperty(
                "TotalBillableLaborMinutes",
                typeof(int),
                propertyInfo: typeof(SR).GetProperty("TotalBillableLaborMinutes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("totalBillableLaborMinutes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                sentinel: 0);

            // TransferredFromId refers to another SR row; CreateForeignKey23 makes this a
            // relationship from SR to SR.
            var transferredFromId = runtimeEntityType.AddProperty(
                "TransferredFromId",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("TransferredFromId", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<TransferredFromId>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            var updated = runtimeEntityType.AddProperty(
                "Updated",
                typeof(DateTime?),
                propertyInfo: typeof(SR).GetProperty("Updated", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("updated", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                valueConverter: new DateTimeValueConverter());

            var updatedById = runtimeEntityType.AddProperty(
                "UpdatedById",
                typeof(long?),
                propertyInfo: typeof(SR).GetProperty("UpdatedById", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("<UpdatedById>k__BackingField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true);

            // Uuid is limited to 36 characters, and a unique index below keeps every non-null
            // value distinct across SRs.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(SR).GetProperty("Uuid", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("uuid", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                nullable: true,
                maxLength: 36);

            // The primary key is a single column, Id, reusing the RuntimeProperty built above; the
            // key must exist before any foreign key elsewhere can point at SR.Id.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // Adding a key does not make it primary; SetPrimaryKey marks it, and
            // CreateForeignKey23 later finds it again through FindKey on the Id property.
            runtimeEntityType.SetPrimaryKey(key);

            // Every foreign-key column except CreatedFromTaskId gets its own single-column
            // non-unique index, starting with BudgetId here and continuing through the numbered
            // index variables, so joins and lookups from the principal side have an index to use.
            var index = runtimeEntityType.AddIndex(
                new[] { budgetId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { categoryId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { causeId });

            var index2 = runtimeEntityType.AddIndex(
                new[] { contractId });

            // indexCreated and indexOccurrenceDate index date columns that are not foreign keys.
            var indexCreated = runtimeEntityType.AddIndex(
                new[] { created });

            var index3 = runtimeEntityType.AddIndex(
                new[] { createdById });

            var index4 = runtimeEntityType.AddIndex(
                new[] { createdFromFieldId });

            var index5 = runtimeEntityType.AddIndex(
                new[] { deviceId });

            var index6 = runtimeEntityType.AddIndex(
                new[] { drawingPinId });

            var index7 = runtimeEntityType.AddIndex(
                new[] { estimateFileId });

            var index8 = runtimeEntityType.AddIndex(
                new[] { initialCauseId });

            var index9 = runtimeEntityType.AddIndex(
                new[] { jobNumberId });

            // This index is unique, matching the unique: true on the LastStateUpdate foreign key;
            // for example, a second SR saved with the same LastStateUpdateId as an existing SR
            // violates it.
            var index10 = runtimeEntityType.AddIndex(
                new[] { lastStateUpdateId },
                unique: true);

            // Unique in the same way for LastUpdateId, pairing with the unique foreign key in
            // CreateForeignKey14.
            var index11 = runtimeEntityType.AddIndex(
                new[] { lastUpdateId },
                unique: true);

            var index12 = runtimeEntityType.AddIndex(
                new[] { locationId });

            // The unique index on Number is the only rule in this model that keeps SR numbers
            // distinct. Number is nullable, and how several rows with a null Number are treated
            // under a unique index depends on the database provider.
            var index13 = runtimeEntityType.AddIndex(
                new[] { number },
                unique: true);

            var indexOccurrenceDate = runtimeEntityType.AddIndex(
                new[] { occurrenceDate });

            var index14 = runtimeEntityType.AddIndex(
                new[] { pmRuleId });

            var index15 = runtimeEntityType.AddIndex(
                new[] { priorityId });

            var index16 = runtimeEntityType.AddIndex(
                new[] { resolutionId });

            var index17 = runtimeEntityType.AddIndex(
                new[] { sourceRuleId });

            var index18 = runtimeEntityType.AddIndex(
                new[] { sourceRuleLocationTypeId });

            var index19 = runtimeEntityType.AddIndex(
                new[] { stateId });

            var index20 = runtimeEntityType.AddIndex(
                new[] { stateReasonId });

            // SyncId is unique, so two SR rows cannot carry the same non-null SyncId.
            var index21 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            var index22 = runtimeEntityType.AddIndex(
                new[] { transferredFromId });

            var index23 = runtimeEntityType.AddIndex(
                new[] { updatedById });

            // Uuid is unique in the same way as SyncId.
            var index24 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // Column order matters in this composite index: CreatedFromTaskId leads, so a query
            // filtering on CreatedFromTaskId = 5 can use it, and so can one filtering on both
            // CreatedFromTaskId = 5 and CreatedFromFieldId = 9. A filter on CreatedFromFieldId
            // alone uses the separate single-column index instead. This index is also what covers
            // the CreatedFromTaskId foreign key.
            var index25 = runtimeEntityType.AddIndex(
                new[] { createdFromTaskId, createdFromFieldId });

            // The returned entity type is the object later passed as declaringEntityType to each
            // CreateForeignKeyN and to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Each CreateForeignKeyN method takes SR's runtime type as the dependent side and a
        /// principal type as the other side, and both must already hold their properties and keys.
        /// The caller has to pass the principal that matches the navigation's CLR type, here the
        /// ServiceBudget entity type. The method returns the foreign key so the caller can keep it.
        /// Calling the same method twice adds a second relationship over the same column.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The SR column is found by name and the principal key by its Id property. The
            // null-forgiving ! only silences the nullable warning and adds no runtime check, so
            // each name string must match a property added by Create. SetNull means deleting the
            // referenced budget leaves the SR in place with BudgetId cleared to null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("BudgetId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // onDependent: true places the Budget navigation on SR, the side holding the foreign
            // key. No inverse collection is added on ServiceBudget, so the relationship can only
            // be navigated from SR.
            var budget = declaringEntityType.AddNavigation("Budget",
                runtimeForeignKey,
                onDependent: true,
                typeof(ServiceBudget),
                propertyInfo: typeof(SR).GetProperty("Budget", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("budget", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            // The navigation local is not returned; it stays registered on declaringEntityType.
            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade: deleting a category deletes every SR whose CategoryId points to it, not
            // just the link. CategoryId is still nullable, so an SR can exist with no category.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CategoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var category = declaringEntityType.AddNavigation("Category",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRCategory),
                propertyInfo: typeof(SR).GetProperty("Category", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("category", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull for the current cause: deleting a ProblemCause clears CauseId on its SRs
            // instead of deleting them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CauseId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var cause = declaringEntityType.AddNavigation("Cause",
                runtimeForeignKey,
                onDependent: true,
                typeof(ProblemCause),
                propertyInfo: typeof(SR).GetProperty("Cause", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("cause", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            // onDependent: false puts the inverse collection on the principal, so ProblemCause.Srs
            // lists the SRs whose CauseId points to it. It pairs only with Cause; InitialCause in
            // CreateForeignKey11 has no inverse, so an SR appears in Srs because of its CauseId,
            // never because of its InitialCauseId. The field looked up here is srs.
            var srs = principalEntityType.AddNavigation("Srs",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<SR>),
                propertyInfo: typeof(ProblemCause).GetProperty("Srs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(ProblemCause).GetField("srs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade: deleting a contract deletes the SRs linked to it through ContractId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var contract = declaringEntityType.AddNavigation("Contract",
                runtimeForeignKey,
                onDependent: true,
                typeof(Contract),
                propertyInfo: typeof(SR).GetProperty("Contract", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("contract", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // CreatedById and UpdatedById both reference the User type but form two separate
            // relationships, CreateForeignKey5 and CreateForeignKey24. Both use SetNull, so
            // deleting a user clears the reference without deleting the SR.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var createdBy = declaringEntityType.AddNavigation("CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(SR).GetProperty("CreatedBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("createdBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedFromFieldId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var createdFromField = declaringEntityType.AddNavigation("CreatedFromField",
                runtimeForeignKey,
                onDependent: true,
                typeof(WorkFormAttributeDefinition),
                propertyInfo: typeof(SR).GetProperty("CreatedFromField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("createdFromField", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey7(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // CreatedFromTask uses SetNull, like CreatedFromField, so removing the originating
            // task or field keeps the SR and clears the column that pointed to it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedFromTaskId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var createdFromTask = declaringEntityType.AddNavigation("CreatedFromTask",
                runtimeForeignKey,
                onDependent: true,
                typeof(ImmsTask),
                propertyInfo: typeof(SR).GetProperty("CreatedFromTask", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("createdFromTask", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey8(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var device = declaringEntityType.AddNavigation("Device",
                runtimeForeignKey,
                onDependent: true,
                typeof(Device),
                propertyInfo: typeof(SR).GetProperty("Device", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("device", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey9(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DrawingPinId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var drawingPin = declaringEntityType.AddNavigation("DrawingPin",
                runtimeForeignKey,
                onDependent: true,
                typeof(DrawingPin),
                propertyInfo: typeof(SR).GetProperty("DrawingPin", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("drawingPin", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey10(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("EstimateFileId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var estimateFile = declaringEntityType.AddNavigation("EstimateFile",
                runtimeForeignKey,
                onDependent: true,
                typeof(FileMetaData),
                propertyInfo: typeof(SR).GetProperty("EstimateFile", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("estimateFile", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey11(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // InitialCause shares ProblemCause as its principal with Cause, but SetNull here
            // clears only InitialCauseId; CauseId is handled separately by CreateForeignKey3.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InitialCauseId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var initialCause = declaringEntityType.AddNavigation("InitialCause",
                runtimeForeignKey,
                onDependent: true,
                typeof(ProblemCause),
                propertyInfo: typeof(SR).GetProperty("InitialCause", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("initialCause", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey12(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("JobNumberId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var jobNumber = declaringEntityType.AddNavigation("JobNumber",
                runtimeForeignKey,
                onDependent: true,
                typeof(JobNumber),
                propertyInfo: typeof(SR).GetProperty("JobNumber", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("jobNumber", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey13(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // unique: true makes this a one-to-one relationship: each SRStateUpdateRecord can be
            // the LastStateUpdate of at most one SR, in line with the unique index on
            // LastStateUpdateId. Deleting that record sets the SR's LastStateUpdateId to null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LastStateUpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: true);

            var lastStateUpdate = declaringEntityType.AddNavigation("LastStateUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRStateUpdateRecord),
                propertyInfo: typeof(SR).GetProperty("LastStateUpdate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("lastStateUpdate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey14(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Same one-to-one pattern as CreateForeignKey13, for LastUpdateId and the SRUpdate
            // type.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LastUpdateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull,
                unique: true);

            // typeof(SRUpdate) resolves through the using alias at the top of the file, which
            // fixes the name to LordaLin.Imms.Data.Entities.SRUpdate ahead of any same-named type
            // from the other imported namespaces.
            var lastUpdate = declaringEntityType.AddNavigation("LastUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRUpdate),
                propertyInfo: typeof(SR).GetProperty("LastUpdate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("lastUpdate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey15(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var location = declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(Location),
                propertyInfo: typeof(SR).GetProperty("Location", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("location", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey16(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade: deleting a PMRule deletes the SRs that reference it through PmRuleId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PmRuleId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var pmRule = declaringEntityType.AddNavigation("PmRule",
                runtimeForeignKey,
                onDependent: true,
                typeof(PMRule),
                propertyInfo: typeof(SR).GetProperty("PmRule", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("pmRule", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            // PMRule's inverse collection is backed by a field named _srs, not srs as on
            // ProblemCause, so each principal type's field name has to be written exactly as it is
            // declared there.
            var srs = principalEntityType.AddNavigation("Srs",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<SR>),
                propertyInfo: typeof(PMRule).GetProperty("Srs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(PMRule).GetField("_srs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey17(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PriorityId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var priority = declaringEntityType.AddNavigation("Priority",
                runtimeForeignKey,
                onDependent: true,
                typeof(Priority),
                propertyInfo: typeof(SR).GetProperty("Priority", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("priority", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey18(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull: deleting a Resolution clears ResolutionId on its SRs and keeps them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ResolutionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var resolution = declaringEntityType.AddNavigation("Resolution",
                runtimeForeignKey,
                onDependent: true,
                typeof(Resolution),
                propertyInfo: typeof(SR).GetProperty("Resolution", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("resolution", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            // Resolution.Srs uses the field _srs, matching the naming on PMRule.
            var srs = principalEntityType.AddNavigation("Srs",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<SR>),
                propertyInfo: typeof(Resolution).GetProperty("Srs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(Resolution).GetField("_srs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey19(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade: deleting the source rule deletes the SRs created from it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SourceRuleId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            // The navigation on SR is typed SRTaskRule, while the inverse collection below is
            // looked up on SRRule; because of DeclaredOnly, Srs and srs must be declared directly
            // on SRRule for those lookups to find them.
            var sourceRule = declaringEntityType.AddNavigation("SourceRule",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRTaskRule),
                propertyInfo: typeof(SR).GetProperty("SourceRule", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("sourceRule", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            var srs = principalEntityType.AddNavigation("Srs",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<SR>),
                propertyInfo: typeof(SRRule).GetProperty("Srs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SRRule).GetField("srs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey20(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade: deleting the referenced LocationType deletes SRs linked to it through
            // SourceRuleLocationTypeId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SourceRuleLocationTypeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var sourceRuleLocationType = declaringEntityType.AddNavigation("SourceRuleLocationType",
                runtimeForeignKey,
                onDependent: true,
                typeof(LocationType),
                propertyInfo: typeof(SR).GetProperty("SourceRuleLocationType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("sourceRuleLocationType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey21(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade on State: deleting an SRState deletes all SRs in that state. For example, an
            // SR with StateId 7 is removed when state 7 is deleted, while deleting a StateReason
            // only clears StateReasonId (CreateForeignKey22).
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StateId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var state = declaringEntityType.AddNavigation("State",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRState),
                propertyInfo: typeof(SR).GetProperty("State", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("state", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey22(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull: deleting a state reason keeps the SR and sets StateReasonId to null.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("StateReasonId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var stateReason = declaringEntityType.AddNavigation("StateReason",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRStateReason),
                propertyInfo: typeof(SR).GetProperty("StateReason", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("stateReason", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey23(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Self-referencing relationship: both declaringEntityType and principalEntityType
            // should be SR's runtime type, and the key is SR's own Id. SetNull means deleting an
            // SR clears TransferredFromId on SRs transferred from it rather than deleting them in
            // a chain.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TransferredFromId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var transferredFrom = declaringEntityType.AddNavigation("TransferredFrom",
                runtimeForeignKey,
                onDependent: true,
                typeof(SR),
                propertyInfo: typeof(SR).GetProperty("TransferredFrom", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("transferredFrom", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            // The inverse collection lives on SR as well: TransferredTo on one SR lists the SRs
            // whose TransferredFromId equals its Id. For example, if SRs 12 and 15 both have
            // TransferredFromId 10, then SR 10's TransferredTo holds those two.
            var transferredTo = principalEntityType.AddNavigation("TransferredTo",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<SR>),
                propertyInfo: typeof(SR).GetProperty("TransferredTo", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("transferredTo", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey24(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull, like CreatedBy: deleting the updating user keeps the SR and clears
            // UpdatedById.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UpdatedById")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // The navigation is typed User with no inverse on User, so it can be followed only
            // from SR.
            var updatedBy = declaringEntityType.AddNavigation("UpdatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(User),
                propertyInfo: typeof(SR).GetProperty("UpdatedBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance),
                fieldInfo: typeof(SR).GetField("updatedBy", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping annotations to the entity type returned by Create. Only
        /// TableName carries a value; the others are set to null explicitly so the relational layer
        /// reads a present-but-empty annotation rather than an absent one.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name means SR is not mapped to a database function.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in the provider's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // No SQL query mapping, so SR rows come from the table itself.
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // SR is mapped to the table named SR; changing this string changes the table every
            // query and command targets.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SR");
            // No view mapping; reads and writes both use the table.
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // With no view name, the view schema stays null as well.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
