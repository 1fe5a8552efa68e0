/*
 * Builds EF Core runtime metadata for DeploymentData as it is owned by DeploymentHistory through
 * the UninstallData navigation and stored in the owner's DeploymentHistory table. Create registers
 * the properties, primary key and indexes. The CreateForeignKey methods then look those properties
 * up by name, so Create has to run first, and each principal type needs a key on Id. The first
 * foreign key forms the ownership link, and the other two point to SR and WT rows.
 * CreateAnnotations supplies the table mapping.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.ChangeTracking;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Storage;
    using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

    [EntityFrameworkInternal]
    public class DeploymentData0EntityType
    {
        /// <summary>
        /// Returns the new entity type, whose properties the CreateForeignKey methods look up when
        /// it is passed to them as declaringEntityType.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The name combines the owner type, the navigation and the CLR type. sharedClrType
            // lets the DeploymentData class back more than one entity type, and each one needs a
            // distinct name. The counts must match what this class adds: six properties, two
            // navigations declared on this type (Sr and Wt), three foreign keys, two unnamed
            // indexes and one key. The change tracking strategy requires the class to raise
            // property changing and changed notifications.
            var runtimeEntityType = model.AddEntityType("LordaLin.Imms.Data.Entities.DeploymentHistory.UninstallData#DeploymentData", typeof(LordaLin.Imms.Data.Entities.DeploymentData), baseEntityType, sharedClrType: true, changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues, indexerPropertyInfo: null, propertyBag: false, propertyCount: 6, navigationCount: 2, foreignKeyCount: 3, unnamedIndexCount: 2, keyCount: 1);

            // DeploymentHistoryId has no property or field on the class, so it is a shadow
            // property that EF holds itself. It serves as both the primary key and the foreign key
            // to the owner. afterSaveBehavior Throw makes saving a changed key value fail, and
            // sentinel 0 marks the value as not yet set.
            var deploymentHistoryId = runtimeEntityType.AddProperty("DeploymentHistoryId", typeof(long), propertyInfo: null, fieldInfo: null, propertyAccessMode: PropertyAccessMode.PreferField, afterSaveBehavior: PropertySaveBehavior.Throw, sentinel: 0L);

            // Category is a nullable enum stored in a string-typed database column.
            var category = runtimeEntityType.AddProperty("Category", typeof(LordaLin.Imms.Client.DeploymentCategory?), propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeploymentData).GetProperty("Category", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeploymentData).GetField("category", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: PropertyAccessMode.PreferField, nullable: true, providerPropertyType: typeof(string));

            // Comment is limited to 4096 characters, which also sets the column size.
            var comment = runtimeEntityType.AddProperty("Comment", typeof(string), propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeploymentData).GetProperty("Comment", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeploymentData).GetField("comment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: PropertyAccessMode.PreferField, nullable: true, maxLength: 4096);

            var date = runtimeEntityType.AddProperty("Date", typeof(DateTime?), propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeploymentData).GetProperty("Date", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeploymentData).GetField("date", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: PropertyAccessMode.PreferField, nullable: false, valueConverter: new LordaLin.Imms.Data.DateTimeValueConverter());

            // SrId and WtId are auto-properties, so the field looked up is the auto-property's
            // backing field.
            var SrId = runtimeEntityType.AddProperty("SrId", typeof(long?), propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeploymentData).GetProperty("SrId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeploymentData).GetField("<SrId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: PropertyAccessMode.PreferField, nullable: true);

            var WtId = runtimeEntityType.AddProperty("WtId", typeof(long?), propertyInfo: typeof(LordaLin.Imms.Data.Entities.DeploymentData).GetProperty("WtId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!, fieldInfo: typeof(LordaLin.Imms.Data.Entities.DeploymentData).GetField("<WtId>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly), propertyAccessMode: PropertyAccessMode.PreferField, nullable: true);

            // The key is the owner reference alone, which allows at most one DeploymentData row
            // per DeploymentHistory.
            var key = runtimeEntityType.AddKey(new[] { deploymentHistoryId });
            runtimeEntityType.SetPrimaryKey(key);

            // Indexes on the two optional reference columns support lookups by SR and WT and the
            // cascades from them.
            var index = runtimeEntityType.AddIndex(new[] { SrId });

            var index0 = runtimeEntityType.AddIndex(new[] { WtId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Ownership link. unique and required tie each DeploymentData to exactly one
        /// DeploymentHistory, and cascade deletes it along with the owner. requiredDependent false
        /// lets a DeploymentHistory exist without uninstall data.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeploymentHistoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                requiredDependent: false,
                ownership: true);

            // The navigation sits on the owner (onDependent false). eagerLoaded true means
            // UninstallData is loaded whenever a DeploymentHistory is queried, with no Include
            // needed.
            principalEntityType.AddNavigation("UninstallData",
                runtimeForeignKey,
                onDependent: false,
                typeof(LordaLin.Imms.Data.Entities.DeploymentData),
                typeof(LordaLin.Imms.Data.Entities.DeploymentHistory).GetProperty("UninstallData", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                typeof(LordaLin.Imms.Data.Entities.DeploymentHistory).GetField("uninstallData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.PreferField,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SrId optionally points to an SR row by its Id; cascade deletes the dependent when
            // that SR row is deleted.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);

            // Unlike UninstallData, Sr can be lazy-loaded but is not eager-loaded, so it is filled
            // only on access or through an Include.
            declaringEntityType.AddNavigation("Sr",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.SR),
                typeof(LordaLin.Imms.Data.Entities.DeploymentData).GetProperty("Sr", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                typeof(LordaLin.Imms.Data.Entities.DeploymentData).GetField("sr", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.PreferField,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Same shape as the SR link, using WtId and WT.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("WtId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false,
                required: false,
                requiredDependent: false,
                ownership: false);

            declaringEntityType.AddNavigation("Wt",
                runtimeForeignKey,
                onDependent: true,
                typeof(LordaLin.Imms.Data.Entities.WT),
                typeof(LordaLin.Imms.Data.Entities.DeploymentData).GetProperty("Wt", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                typeof(LordaLin.Imms.Data.Entities.DeploymentData).GetField("wt", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)!,
                PropertyAccessMode.PreferField,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// TableName names the owner's table, so the owned values are stored as columns in the
        /// DeploymentHistory row. The null entries mean there is no function, schema, raw SQL query
        /// or view mapping.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "DeploymentHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
