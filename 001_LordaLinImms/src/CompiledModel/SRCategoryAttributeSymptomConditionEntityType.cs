/*
 * Builds the EF Core runtime metadata for the SRCategoryAttributeSymptomCondition entity. Create
 * registers the entity type with six field-backed properties, a primary key on Id and two indexes.
 * CreateForeignKey1 then links AssociationId to a principal type's Id and adds the Association
 * navigation. CreateAnnotations maps the type to its table and ends with the Customize hook.
 * Create must run before CreateForeignKey1, because that method looks up the AssociationId
 * property it added.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System.Reflection;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public partial class SRCategoryAttributeSymptomConditionEntityType
    {
        /// <summary>
        /// Adds the entity type to the model and returns it, so the caller can pass it to
        /// CreateForeignKey1 and CreateAnnotations. Every property uses PropertyAccessMode.Field,
        /// so EF reads and writes the named backing fields directly rather than going through
        /// property accessors.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // With ChangingAndChangedNotificationsWithOriginalValues, the entity class must raise
            // property changing and changed notifications, and EF also keeps original values. The
            // count arguments size the type's internal collections. propertyCount is 6, matching
            // the six AddProperty calls below.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRCategoryAttributeSymptomCondition",
                typeof(global::LordaLin.Imms.Data.Entities.SRCategoryAttributeSymptomCondition),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                navigationCount: 2,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id and its field id are declared on the DataEntity base class. With
            // ValueGenerated.OnAdd and a sentinel of 0L, an Id of 0 is treated as unset, so the
            // database supplies the value on insert. PropertySaveBehavior.Throw makes any change
            // to Id after it has been saved throw.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // AssociationId is bound to the auto-property's backing field. A null sentinel means
            // null counts as not set. It is kept in a variable for the index below and is found by
            // name again in CreateForeignKey1.
            var associationId = runtimeEntityType.AddProperty(
                "AssociationId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRCategoryAttributeSymptomCondition).GetProperty("AssociationId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRCategoryAttributeSymptomCondition).GetField("<AssociationId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);
            // The provider type is string, so values are converted between EavConditionCriteria?
            // and a text column when reading and writing.
            runtimeEntityType.AddProperty(
                "Criteria",
                typeof(global::LordaLin.Imms.Client.EavConditionCriteria?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRCategoryAttributeSymptomCondition).GetProperty("Criteria", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRCategoryAttributeSymptomCondition).GetField("_criteria", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            // The sentinel false is the value EF treats as the CLR default for this flag.
            runtimeEntityType.AddProperty(
                "IncludeDescendants",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRCategoryAttributeSymptomCondition).GetProperty("IncludeDescendants", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRCategoryAttributeSymptomCondition).GetField("_includeDescendants", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);
            // SyncId also comes from DataEntity. It is held in a variable because the unique index
            // below is built on it.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // The sentinel is taken from the provider side: whichever DataSyncStatus value
            // converts to provider value 0 counts as unset.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field).SetSentinelFromProviderValue(0);
            // The primary key consists of Id alone.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);
            // A non-unique index on the foreign key column, supporting lookups of conditions by
            // their association.
            var index = runtimeEntityType.AddIndex(
                new[] { associationId });

            // The unique flag means no two rows may share a SyncId value.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Precondition: the principal type must already have its Id property and a key on it, or
        /// FindKey finds nothing. Cascade means deleting the principal row deletes its conditions.
        /// unique: false allows many conditions per principal.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssociationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: false);

            // The navigation lives on the dependent side (onDependent: true) and is typed
            // SRCategoryAttribute. It is read and written through the _association field.
            declaringEntityType.AddNavigation("Association",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SRCategoryAttribute),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRCategoryAttributeSymptomCondition).GetProperty("Association", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRCategoryAttributeSymptomCondition).GetField("_association", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The null values for function, schema, SQL query and view state that the type is not
        /// mapped to any of these; only the table name is set.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRCategoryAttributeSymptomCondition");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

            // Runs last, so a partial implementation can adjust or override the annotations added
            // above.
            Customize(runtimeEntityType);
        }

        /// <summary>
        /// A partial method without a body here. If no other part of the class implements it, the
        /// call above is dropped by the language.
        /// </summary>
        static partial void Customize(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType);
    }
}
