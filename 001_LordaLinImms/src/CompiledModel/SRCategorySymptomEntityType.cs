/*
 * Builds the runtime Entity Framework Core metadata for SRCategorySymptom, a row that links one
 * SRCategory to one Symptom by their ids. Create adds the entity's scalar properties, primary key
 * and indexes to the model. CreateForeignKey1 and CreateForeignKey2 then look properties up by
 * name to add the required links to category and symptom, so Create must run on the same entity
 * type first. CreateAnnotations maps the entity to its table, and every member is accessed through
 * a backing field found by reflection.
 */
using System.Reflection;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class SRCategorySymptomEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts size the entity type's storage and match what is added in this file: five
            // properties, two navigations, two foreign keys, three indexes and one key. The
            // change-tracking strategy needs SRCategorySymptom to raise property-changing and
            // property-changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRCategorySymptom",
                typeof(SRCategorySymptom),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id, SyncId and SyncStatus are looked up on DataEntity with DeclaredOnly, so they
            // must be declared on DataEntity itself. An Id of 0 marks an unsaved entity whose key
            // the database generates on insert, and changing Id after saving throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(DataEntity).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("id", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                valueGenerated: ValueGenerated.OnAdd,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            // The field is the backing field of the auto-property CategoryId; if CategoryId stops
            // being an auto-property, GetField returns null.
            var categoryId = runtimeEntityType.AddProperty(
                "CategoryId",
                typeof(long),
                propertyInfo: typeof(SRCategorySymptom).GetProperty("CategoryId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategorySymptom).GetField("<CategoryId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var symptomId = runtimeEntityType.AddProperty(
                "SymptomId",
                typeof(long),
                propertyInfo: typeof(SRCategorySymptom).GetProperty("SymptomId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategorySymptom).GetField("<SymptomId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(DataEntity).GetProperty("SyncId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncId", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(DataSyncStatus),
                propertyInfo: typeof(DataEntity).GetProperty("SyncStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DataEntity).GetField("syncStatus", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            // The sentinel is given as the stored value 0 and converted to a DataSyncStatus
            // through the property's mapping; Entity Framework treats that value as unset.
            syncStatus.SetSentinelFromProviderValue(0);

            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Serves lookups of links by symptom alone, which the composite index below cannot
            // serve because it begins with CategoryId.
            var index = runtimeEntityType.AddIndex(
                new[] { symptomId });

            // Duplicate non-null SyncId values are rejected by the database.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Each category and symptom pair may appear only once; for example, while a row with
            // CategoryId 3 and SymptomId 7 exists, inserting a second one fails.
            var index1 = runtimeEntityType.AddIndex(
                new[] { categoryId, symptomId },
                unique: true);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // The principal must have a key on its Id property, or FindKey returns null. The link
            // is required, and deleting a category also deletes its rows here.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CategoryId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                ownership: false);

            var category = declaringEntityType.AddNavigation("Category",
                runtimeForeignKey,
                onDependent: true,
                typeof(SRCategory),
                propertyInfo: typeof(SRCategorySymptom).GetProperty("Category", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategorySymptom).GetField("_category", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Same shape as CreateForeignKey1 but on SymptomId: deleting a symptom deletes the
            // rows that link it to categories.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SymptomId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: true,
                ownership: false);

            var symptom = declaringEntityType.AddNavigation("Symptom",
                runtimeForeignKey,
                onDependent: true,
                typeof(Symptom),
                propertyInfo: typeof(SRCategorySymptom).GetProperty("Symptom", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRCategorySymptom).GetField("_symptom", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);
            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Only the table name is set; the null annotations leave the entity mapped to this
            // table in the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRCategorySymptom");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
