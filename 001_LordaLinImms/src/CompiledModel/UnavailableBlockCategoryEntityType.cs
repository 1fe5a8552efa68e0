/*
 * Builds Entity Framework Core runtime metadata for the UnavailableBlockCategory entity. Create
 * registers the entity type on a RuntimeModel with six field-backed properties, a primary key on
 * Id and a unique index on SyncId. CreateAnnotations then attaches relational annotations that map
 * the type to a table. CreateAnnotations takes the RuntimeEntityType that Create returns, so
 * Create must run first. Id, SyncId and SyncStatus come from the DataEntity base type; the rest
 * are declared on UnavailableBlockCategory itself.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    ///     Pre-generated entity type implementation for UnavailableBlockCategory, required for use with Native AOT.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class UnavailableBlockCategoryEntityType
    {
        /// <summary>
        /// Declares the entity and all its members on the given model. The counts passed to
        /// AddEntityType describe what this method adds: six AddProperty calls, one key, one index
        /// with no name and no foreign keys, so adding or removing a member means changing the
        /// matching count. The ChangingAndChangedNotificationsWithOriginalValues strategy has EF
        /// rely on the entity's property-changing and property-changed notifications rather than
        /// snapshot comparison.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.UnavailableBlockCategory",
                typeof(global::LordaLin.Imms.Data.Entities.UnavailableBlockCategory),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyBag: false,
                propertyCount: 6,
                foreignKeyCount: 0,
                unnamedIndexCount: 1,
                keyCount: 1);

            // Reflection uses DeclaredOnly, so inherited members must be looked up on DataEntity,
            // the type that declares them; looking them up on UnavailableBlockCategory would
            // return null. Field access mode makes EF read and write the id field directly,
            // bypassing the property. With OnAdd and a sentinel of 0L, an Id of 0 counts as unset
            // and gets a generated value on insert. Changing Id after the entity is saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: 0L);

            // Description may be null and is capped at 8000 characters; it is read through the
            // description field.
            var Description = runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.UnavailableBlockCategory).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.UnavailableBlockCategory).GetField("description", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);

            // Disabled uses false, the CLR default for bool, as its sentinel.
            var Disabled = runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.UnavailableBlockCategory).GetProperty("Disabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.UnavailableBlockCategory).GetField("disabled", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            // Name may be null and, unlike Description, has no maximum length set here.
            var Name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.UnavailableBlockCategory).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.UnavailableBlockCategory).GetField("name", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncId is a nullable long on DataEntity, and it is the column the unique index below
            // covers.
            var SyncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);

            // SyncStatus is typed as the DataSyncStatus type and read through the base-class
            // syncStatus field.
            var SyncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // The sentinel is given as the stored provider value 0, which EF converts back into a
            // DataSyncStatus value for the property.
            SyncStatus.SetSentinelFromProviderValue(0);

            // The only key is on id, and it becomes the primary key in the next step.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // The null name makes this the one unnamed index counted in AddEntityType. Because it
            // is unique, two rows cannot share the same SyncId value.
            var index = runtimeEntityType.AddIndex(
                new[] { SyncId },
                null,
                unique: true);
            // The caller passes this instance to CreateAnnotations.
            return runtimeEntityType;
        }

        /// <summary>
        /// Adds the relational annotations after Create has built the entity type, so it expects
        /// the instance that Create returned.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // Null function, SQL query and view annotations leave the entity mapped to no
            // function, raw query or view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is the only non-null relational annotation, so the entity maps to the
            // UnavailableBlockCategory table.
            runtimeEntityType.AddAnnotation("Relational:TableName", "UnavailableBlockCategory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            // A null view schema matches the null view name above.
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

        }
    }
}
