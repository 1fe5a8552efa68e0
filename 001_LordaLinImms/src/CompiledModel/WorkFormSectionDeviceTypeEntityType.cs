/*
 * Warning 219 is suppressed because several locals below (the indexes and navigations) are
 * assigned but never read, and 612/618 because any obsolete members used go unreported.
 */
#pragma warning disable 219, 612, 618
#nullable enable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class WorkFormSectionDeviceTypeEntityType
    {
        /// <summary>
        /// Registers the WorkFormSectionDeviceType entity in the runtime model and adds its
        /// properties, primary key and indexes. The counts passed to AddEntityType must match what
        /// is added afterwards: five properties, two navigations declared on this type (DeviceType
        /// and Section), two foreign keys, three indexes and one key. The collection navigation
        /// DeviceTypes is added to WorkFormSection, not here. Call this before CreateForeignKey1
        /// and CreateForeignKey2, which look up DeviceTypeId, SectionId and the principal's Id by
        /// name and dereference the results with the null-forgiving operator.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.WorkFormSectionDeviceType",
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormSectionDeviceType),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                navigationCount: 2,
                foreignKeyCount: 2,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id is declared on the DataEntity base type and read through its private field id,
            // because access mode Field bypasses the property. The sentinel 0L marks an unset key:
            // an entity added with Id 0 has its value generated on insert, while a non-zero Id is
            // sent as given. Throw means changing Id after the entity has been saved raises an
            // error instead of issuing an update.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // DeviceTypeId is a nullable long stored in the compiler-generated auto-property
            // backing field, so a row may exist with no device type.
            var DeviceTypeId = runtimeEntityType.AddProperty(
                "DeviceTypeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormSectionDeviceType).GetProperty("DeviceTypeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormSectionDeviceType).GetField("<DeviceTypeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // SectionId follows the same pattern as DeviceTypeId: nullable, and read and written
            // through the auto-property backing field.
            var SectionId = runtimeEntityType.AddProperty(
                "SectionId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormSectionDeviceType).GetProperty("SectionId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormSectionDeviceType).GetField("<SectionId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // SyncId comes from the DataEntity base through the field syncId and is nullable. The
            // unique index added below applies to this column.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // SyncStatus is a DataSyncStatus value held in the base field syncStatus and is not
            // nullable.
            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is the enum value whose provider value is 0. EF compares the property
            // with this value to tell whether SyncStatus was explicitly set.
            SyncStatus.SetSentinelFromProviderValue(0);

            // The only key is Id alone, and it also serves as the primary key. FindKey on Id in
            // the ForeignKey methods relies on this key shape on principal types.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A non-unique index on DeviceTypeId alone. The composite index below leads with
            // SectionId, so it does not help lookups or the foreign key that filter by
            // DeviceTypeId only.
            var index = runtimeEntityType.AddIndex(
                new[] { DeviceTypeId });

            // A unique index on SyncId, so no two rows can carry the same non-null SyncId.
            var index0 = runtimeEntityType.AddIndex(
                new[] { SyncId },
                unique: true);

            // A unique index on (SectionId, DeviceTypeId), so a section can be linked to a given
            // device type at most once. For example, a second row with SectionId 5 and
            // DeviceTypeId 9 is rejected. Because SectionId is the leading column, this index also
            // covers the SectionId foreign key.
            var index1 = runtimeEntityType.AddIndex(
                new[] { SectionId, DeviceTypeId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links DeviceTypeId to the Id key of the principal DeviceType entity. The principal must
        /// already have its Id property and key, and the default argument requires them to exist.
        /// Cascade delete removes these link rows when their device type is deleted. The only
        /// navigation added is DeviceType on the dependent side, so DeviceType gets no collection
        /// back to these rows.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceTypeId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // onDependent true places the reference navigation on WorkFormSectionDeviceType. It is
            // accessed through the private field deviceType, not through the DeviceType property
            // setter.
            var deviceType = declaringEntityType.AddNavigation("DeviceType",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.DeviceType),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormSectionDeviceType).GetProperty("DeviceType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormSectionDeviceType).GetField("deviceType", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links SectionId to the Id key of WorkFormSection with cascade delete, so deleting a
        /// section deletes its device-type links. Unlike CreateForeignKey1, this relationship is
        /// navigable from both ends.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SectionId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // Section is the reference from a link row to its owning WorkFormSection, held in the
            // private field section.
            var section = declaringEntityType.AddNavigation("Section",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormSection),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormSectionDeviceType).GetProperty("Section", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormSectionDeviceType).GetField("section", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // DeviceTypes is the inverse collection added to the principal WorkFormSection, typed
            // as ICollection of link rows and backed by its field deviceTypes. It counts toward
            // WorkFormSection's navigationCount, not toward this type's count.
            var deviceTypes = principalEntityType.AddNavigation("DeviceTypes",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.WorkFormSectionDeviceType>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormSection).GetProperty("DeviceTypes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.WorkFormSection).GetField("deviceTypes", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Maps the entity to the table WorkFormSectionDeviceType. The null schema leaves the
        /// provider's default schema in effect. The null function, SQL query and view annotations
        /// mean the entity is read only from that table, not from a function, raw query or view.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "WorkFormSectionDeviceType");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
