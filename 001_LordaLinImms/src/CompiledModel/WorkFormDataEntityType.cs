/*
 * Builds the runtime metadata for the WorkFormData entity in an Entity Framework Core compiled
 * model. It declares six foreign keys from WorkFormData to other entities, each with a navigation
 * on the WorkFormData side, and adds relational annotations that map the entity to a table. Each
 * CreateForeignKeyN method takes the declaring type and a principal type, looks up the foreign-key
 * property and the principal's "Id" key, and registers the key. It then attaches a navigation that
 * EF reads and writes through a private backing field. The named properties and the principal key
 * must already exist on both runtime entity types before these methods run, and the caller pairs
 * each method with its principal type.
 */
namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public partial class WorkFormDataEntityType
    {
        /// <summary>
        /// Links CreatedById to the principal's Id as an optional, non-unique key, so many
        /// WorkFormData rows can point at one User. The method returns the key so the caller can
        /// register it further.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // With SetNull, deleting the principal row clears CreatedById on its dependents
            // instead of deleting them, which requires the key to be optional (required: false).
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("CreatedById")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull, unique: false, required: false, requiredDependent: false, ownership: false);

            // The navigation is added after the key because it needs runtimeForeignKey.
            // onDependent: true places "CreatedBy" on WorkFormData, pointing towards the
            // principal.
            declaringEntityType.AddNavigation(
                "CreatedBy",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.User),
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData).GetProperty("CreatedBy", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData).GetField("createdBy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Same pattern for DeviceId and the Device navigation. Deleting a Device nulls DeviceId on
        /// the related WorkFormData rows.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull, unique: false, required: false, requiredDependent: false, ownership: false);

            declaringEntityType.AddNavigation(
                "Device",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Device),
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData).GetProperty("Device", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData).GetField("device", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// RevisionId uses Cascade rather than SetNull. Deleting a WorkFormRevision deletes every
        /// WorkFormData row that references it, although the key itself stays optional, so a row
        /// may have no revision at all.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("RevisionId")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade, unique: false, required: false, requiredDependent: false, ownership: false);

            // The "Revision" navigation is backed by the private revision field and is lazily
            // loaded like the others.
            declaringEntityType.AddNavigation(
                "Revision",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormRevision),
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData).GetProperty("Revision", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData).GetField("revision", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// SrId and the Sr navigation are typed as SR. Deleting the principal sets SrId to null on
        /// the dependents.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey4(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // The principal key is looked up by its "Id" property, so the SR entity type must
            // expose a key over exactly that one property.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull, unique: false, required: false, requiredDependent: false, ownership: false);

            declaringEntityType.AddNavigation(
                "Sr",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SR),
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData).GetProperty("Sr", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData).GetField("sr", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey5(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // TaskId is the second cascading key. Removing a Task removes its WorkFormData rows,
            // so a Task deletion can remove the same row that a revision deletion would.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TaskId")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade, unique: false, required: false, requiredDependent: false, ownership: false);

            declaringEntityType.AddNavigation(
                "Task",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Task),
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData).GetProperty("Task", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData).GetField("task", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey6(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // WtId and the Wt navigation are typed as WT, with SetNull on delete, matching the
            // CreatedBy, Device and Sr keys.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("WtId")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType, deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.SetNull, unique: false, required: false, requiredDependent: false, ownership: false);

            declaringEntityType.AddNavigation(
                "Wt",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WT),
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData).GetProperty("Wt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData).GetField("wt", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: false,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping for WorkFormData. The null values mark settings that are
        /// left unset, so the entity maps to a plain table rather than a view, a function or a SQL
        /// query.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // TPH (table per hierarchy) stores any types derived from WorkFormData in the same
            // table as WorkFormData.
            runtimeEntityType.AddAnnotation("Relational:MappingStrategy", "TPH");
            // A null schema leaves the table in the database's default schema.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table is named "WorkFormData", matching the entity name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "WorkFormData");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
