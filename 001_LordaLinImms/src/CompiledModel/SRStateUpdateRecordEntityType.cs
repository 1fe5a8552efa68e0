/*
 * Registers the SRStateUpdateRecord entity in an EF Core runtime model as a type in a
 * discriminator hierarchy, adding its one column SrId, an index on it and an optional many-to-one
 * link to SR. Create must run first, because CreateForeignKey1 finds SrId by name on the type that
 * Create returns. The SR entity type must also already have its key on Id, or FindKey yields null.
 * CreateAnnotations then maps the type to the StateUpdateRecord table.
 */
using System.Collections.Generic;
using System.Reflection;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class SRStateUpdateRecordEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The base type arrives through baseEntityType, and rows of this type are told apart
            // by the DTYPE column holding "SRStateUpdateRecord". The counts match what this class
            // adds to this type: one property, one navigation, one foreign key and one unnamed
            // index.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRStateUpdateRecord",
                typeof(SRStateUpdateRecord),
                baseEntityType,
                discriminatorProperty: "DTYPE",
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorValue: "SRStateUpdateRecord",
                propertyCount: 1,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 1);

            // Field access makes EF read and write the auto-property's backing field directly,
            // bypassing the property's accessors. A null SrId means the record points at no SR.
            var srId = runtimeEntityType.AddProperty(
                "SrId",
                typeof(long?),
                propertyInfo: typeof(SRStateUpdateRecord).GetProperty("SrId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRStateUpdateRecord).GetField("<SrId>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The index is non-unique, so many records may share one SrId, and it serves lookups
            // from an SR to its records.
            runtimeEntityType.AddIndex(
                new[] { srId },
                unique: false);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Links SrId to SR's key on Id. With cascade delete, deleting an SR also deletes its
            // state update records.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var sr = declaringEntityType.AddNavigation("Sr",
                runtimeForeignKey,
                onDependent: true,
                typeof(SR),
                propertyInfo: typeof(SRStateUpdateRecord).GetProperty("Sr", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SRStateUpdateRecord).GetField("sr", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            // The inverse collection is added to SR's entity type rather than this one, which is
            // why navigationCount above counts only Sr.
            var stateUpdateRecords = principalEntityType.AddNavigation("StateUpdateRecords",
                runtimeForeignKey,
                onDependent: false,
                typeof(ICollection<SRStateUpdateRecord>),
                propertyInfo: typeof(SR).GetProperty("StateUpdateRecords", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(SR).GetField("stateUpdateRecords", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Only the table name is set, and it differs from the class name. The null entries
            // leave schema, function, SQL query and view mappings unset.
            runtimeEntityType.AddAnnotation("Relational:TableName", "StateUpdateRecord");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
