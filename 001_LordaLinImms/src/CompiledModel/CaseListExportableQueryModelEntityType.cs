/*
 * Registers CaseListExportableQueryModel in EF Core's runtime model with rows drawn from a raw SQL
 * query over the SR table joined to its pin, contract, calendar, customer, state, category,
 * priority and location. Create maps each scalar property to the query column of the same name,
 * CreateForeignKey1 links CategoryId to SRCategory through an eagerly loaded navigation, and
 * CreateAnnotations attaches the SQL and clears the table and view names. CreateForeignKey1 needs
 * Create to have run first, since it looks up the CategoryId property.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using System.Linq;
    using System.Reflection;
    using LordaLin.Imms.Data;
    using LordaLin.Imms.Data.Entities;
    using LordaLin.Imms.Models.QueryModels;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;

    /// <summary>
    /// Runtime model entry for the case list's export rows, read through dc.Set: a keyless query
    /// model over the non-reference cases with the names the export shows. Each scalar member maps
    /// a column of the same name in the SQL below; the lists (assignees, devices, custom fields)
    /// and the place address, which the SQL can't give, are not mapped: the export fills them
    /// from the rows' cases (GetCaseListModelsAction.PopulateExportableDetailsAsync).
    /// </summary>
    [EntityFrameworkInternal]
    public class CaseListExportableQueryModelEntityType
    {
        /// <summary>
        /// Computed once: value-type and string properties only, so lists and object members drop
        /// out, and LocationPlaceAddress is excluded by name; for example SrDueDate as DateTime?
        /// and StateName as string pass, an IList property does not.
        /// </summary>
        private static readonly PropertyInfo[] Columns = typeof(CaseListExportableQueryModel).GetProperties()
            .Where(it => (it.PropertyType.IsValueType || it.PropertyType == typeof(string)) && it.Name != nameof(CaseListExportableQueryModel.LocationPlaceAddress))
            .ToArray();

        /// <summary>
        /// propertyCount follows Columns, so adding a scalar member updates it; the single
        /// navigation and foreign key match CreateForeignKey1.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name string must match the model type's full name.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Models.QueryModels.CaseListExportableQueryModel",
                typeof(CaseListExportableQueryModel),
                baseEntityType,
                propertyCount: Columns.Length,
                navigationCount: 1,
                foreignKeyCount: 1);

            // Init-only members are set through their backing fields; dates pass through
            // DateTimeValueConverter as the entities' do, and the category type is stored as text.
            foreach (var column in Columns)
            {
                // Unwraps Nullable, so DateTime? gives DateTime while long stays long.
                var type = Nullable.GetUnderlyingType(column.PropertyType) ?? column.PropertyType;
                // No column name is set, so each SQL alias must equal its property name. A long is
                // non-nullable, a long? or string nullable. Both DateTime and DateTime? get the
                // converter because the test uses the unwrapped type, and enums read as text.
                runtimeEntityType.AddProperty(
                    column.Name,
                    column.PropertyType,
                    propertyInfo: column,
                    fieldInfo: column.DeclaringType!.GetField($"<{column.Name}>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                    propertyAccessMode: PropertyAccessMode.Field,
                    nullable: !column.PropertyType.IsValueType || type != column.PropertyType,
                    valueConverter: type == typeof(DateTime) ? new DateTimeValueConverter() : null,
                    providerPropertyType: type.IsEnum ? typeof(string) : null);
            }

            // Returned to the caller, which passes it to CreateForeignKey1 and CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>The row's category, loaded with the row (the list's query projected it).</summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The CategoryId column comes from sr."CategoryId"; the null-forgiving operators
            // assume both properties and SRCategory's key already exist.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CategoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType);

            // The navigation is read and written through CaseListQueryModel's own Category member
            // and field, found with DeclaredOnly. Being eager-loaded, queries bring the category
            // with no Include.
            declaringEntityType.AddNavigation("Category",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRCategory),
                propertyInfo: typeof(CaseListQueryModel).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(CaseListQueryModel).GetField("<Category>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            // The caller needs the foreign key; the navigation is already attached to it.
            return runtimeForeignKey;
        }

        /// <summary>
        /// The SQL uses COALESCE where a LEFT JOIN can yield NULL for a non-nullable member, so a
        /// case with no state gets StateName '' and StateColor 0, and one with no pin gets X and Y
        /// 0. The three flags are EXISTS checks on LogicalState rows of the case's state.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Function and schema are cleared so the SQL query alone defines the rows.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            // The rows BuildDetailedCaseQuery projects, with the export's names (priority,
            // location path, contract and customer).
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", """
                SELECT sr."Id" AS "SrId", sr."Closed" AS "SrClosed", sr."Created" AS "SrCreated", sr."DueDate" AS "SrDueDate",
                    sr."LastModified" AS "SrLastModified", sr."AllTasks" AS "SrAllTasksCount", sr."Name" AS "SrName", sr."Number" AS "SrNumber",
                    sr."ReportedOn" AS "SrReportedOn", sr."DrawingPinId" IS NOT NULL AS "HasDrawingPin",
                    COALESCE(pin."X", 0) AS "SrDrawingPinX", COALESCE(pin."Y", 0) AS "SrDrawingPinY",
                    sr."ContractId", calendar."TimeZoneId" AS "ContractCalendarTimeZoneId", sr."CreatedById", sr."UpdatedById",
                    sr."StateId", COALESCE(state."Name", '') AS "StateName", COALESCE(state."Color", 0) AS "StateColor", state."Order" AS "StateOrder",
                    EXISTS (SELECT 1 FROM "LogicalState" l WHERE l."StateId" = sr."StateId" AND l."Kind" = 'SR_CANCELED') AS "IsCancelled",
                    EXISTS (SELECT 1 FROM "LogicalState" l WHERE l."StateId" = sr."StateId" AND l."Kind" = 'SR_CLOSED') AS "IsClosed",
                    EXISTS (SELECT 1 FROM "LogicalState" l WHERE l."StateId" = sr."StateId" AND l."Kind" = 'SR_SUSPENDED') AS "IsSuspended",
                    sr."CategoryId", category."SRCategory_Type" AS "CategoryType",
                    sr."PriorityId", COALESCE(priority."Color", 0) AS "PriorityColor", COALESCE(priority."PriorityNum", 0) AS "PriorityNum", priority."Name" AS "PriorityName",
                    sr."LocationId", COALESCE(location."Name", '') AS "LocationName", location."FullPathName" AS "LocationFullPathName",
                    contract."Name" AS "ContractName", customer."Name" AS "ContractCustomerName",
                    sr."TotalActivityMinutes" AS "SrTotalActivityMinutes", sr."TotalBillableLaborMinutes" AS "SrTotalBillableLaborMinutes"
                FROM "SR" sr
                LEFT JOIN "DrawingPin" pin ON pin."Id" = sr."DrawingPinId"
                LEFT JOIN "Contract" contract ON contract."Id" = sr."ContractId"
                LEFT JOIN "WorkCalendar" calendar ON calendar."Id" = contract."CalendarId"
                LEFT JOIN "Organization" customer ON customer."Id" = contract."CustomerId"
                LEFT JOIN "EntityState" state ON state."Id" = sr."StateId"
                LEFT JOIN "EntityCategory" category ON category."Id" = sr."CategoryId"
                LEFT JOIN "Priority" priority ON priority."Id" = sr."PriorityId"
                LEFT JOIN "Location" location ON location."Id" = sr."LocationId"
                WHERE sr."SyncStatus" & 2 = 0
                """);
            // Table and view names are null too, keeping EF from reading any table or view for
            // this type.
            runtimeEntityType.AddAnnotation("Relational:TableName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
