/*
 * Adds WTStateUpdateRecord to the EF Core runtime model. The type has discriminator column DTYPE
 * with value WTStateUpdateRecord, a nullable indexed WtId property and a many-to-one link to WT,
 * whose inverse collection is StateUpdateRecords. Create must run first, because CreateForeignKey1
 * looks up WtId on this type and the Id key on WT. CreateAnnotations then maps the type to the
 * StateUpdateRecord table.
 */
using System.Reflection;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class WTStateUpdateRecordEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The counts match what this file adds: one property, one navigation, one foreign key
            // and one unnamed index, with no key of its own.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WTStateUpdateRecord",
                typeof(WTStateUpdateRecord),
                baseEntityType,
                sharedClrType: false,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "WTStateUpdateRecord",
                derivedTypesCount: 0,
                propertyCount: 1,
                complexPropertyCount: 0,
                navigationCount: 1,
                skipNavigationCount: 0,
                servicePropertyCount: 0,
                foreignKeyCount: 1,
                unnamedIndexCount: 1,
                namedIndexCount: 0,
                keyCount: 0,
                triggerCount: 0);

            // Field access mode makes EF read and write the auto-property's backing field
            // directly, bypassing the property accessors; a null WtId means the record has no WT.
            var wtId = runtimeEntityType.AddProperty(
                "WtId",
                typeof(long?),
                propertyInfo: typeof(WTStateUpdateRecord).GetProperty("WtId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WTStateUpdateRecord).GetField("<WtId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Unnamed index on WtId, the column that CreateForeignKey1 turns into the foreign key.
            runtimeEntityType.AddIndex(new[] { wtId });

            return runtimeEntityType;
        }

        /// <summary>
        /// Links WtId to WT's Id key, so WT's key must already exist in the model. Cascade means
        /// deleting a WT deletes its state update records, and unique: false allows many records
        /// per WT.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("WtId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: false);

            // Reference navigation from the record to its WT, stored in the private field wt.
            var wt = declaringEntityType.AddNavigation("Wt",
                runtimeForeignKey,
                onDependent: true,
                typeof(WT),
                propertyInfo: typeof(WTStateUpdateRecord).GetProperty("Wt", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WTStateUpdateRecord).GetField("wt", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            // Inverse collection on WT, so records tracked for a WT show up in its
            // StateUpdateRecords.
            var stateUpdateRecords = principalEntityType.AddNavigation("StateUpdateRecords",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<WTStateUpdateRecord>),
                propertyInfo: typeof(WT).GetProperty("StateUpdateRecords", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(WT).GetField("<StateUpdateRecords>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Only the table name is set; function, schema, SQL query and view annotations are null,
        /// so the entity maps to the StateUpdateRecord table with no explicit schema.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "StateUpdateRecord");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
