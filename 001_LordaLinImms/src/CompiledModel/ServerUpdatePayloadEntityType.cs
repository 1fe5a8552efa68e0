/*
 * Builds the runtime EF Core metadata for the ServerUpdatePayload entity and links it one-to-one
 * with ServerUpdateJob. Create must run first, because CreateForeignKey1 looks up the JobId
 * property and the principal's Id key by name and its null-forgiving lookups would fail otherwise.
 * Create adds properties, the key and the indexes. CreateForeignKey1 adds the relationship and the
 * navigations on both sides. CreateAnnotations maps the type to its table. Each property binds
 * both a public property and a private field, so values can be read and written through the field
 * directly.
 */
using System;

namespace LordaLin.Imms.CompiledModel {
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class ServerUpdatePayloadEntityType
    {
        /// <summary>
        /// Registers the entity in the model and returns it for the later foreign-key and
        /// annotation steps; baseEntityType is passed through, so the type can sit in an
        /// inheritance hierarchy when one is given.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(
            global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts let the model pre-size its collections and match what is added below: six
            // properties, one key, two indexes, one foreign key and the Job navigation. The
            // change-tracking strategy expects the entity to raise changing and changed
            // notifications rather than relying on snapshot comparison.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ServerUpdatePayload",
                typeof(global::LordaLin.Imms.Data.Entities.ServerUpdatePayload),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 6,
                navigationCount: 1,
                foreignKeyCount: 1,
                unnamedIndexCount: 2,
                keyCount: 1);

            // Id and the two sync members come from the DataEntity base type, so reflection runs
            // against that type. With OnAdd and a sentinel of 0, an entity whose Id is still 0 is
            // treated as unset and receives a store-generated value on insert. Throw makes any
            // change to Id after saving an error.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // Data and Type use hand-written private fields, while JobId uses the compiler-named
            // backing field of an auto-property.
            runtimeEntityType.AddProperty(
                "Data",
                typeof(byte[]),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdatePayload).GetProperty("Data", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdatePayload).GetField("_data", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // A sentinel of 0 means a JobId of 0 counts as not yet set, which lets the key of a
            // newly added Job flow in when both are saved together.
            var jobId = runtimeEntityType.AddProperty(
                "JobId",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdatePayload).GetProperty("JobId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdatePayload).GetField("<JobId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                sentinel: 0L);

            // SyncId is the only property marked nullable here, so a payload can exist before it
            // has any sync identity.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);

            // The sentinel is given as the provider value 0 and converted back to a
            // DataSyncStatus, so the enum member stored as 0 counts as the unset state.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly))
                .SetSentinelFromProviderValue(0);

            runtimeEntityType.AddProperty(
                "Type",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdatePayload).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdatePayload).GetField("_type", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // Id alone forms the primary key that the table is keyed on.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // A unique index on JobId lets each job own at most one payload row, which backs the
            // one-to-one foreign key below.
            var index = runtimeEntityType.AddIndex(
                new[] { jobId },
                unique: true);

            // Every non-null SyncId must differ from the others.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Requires Create to have added JobId to declaringEntityType and requires the principal to
        /// already have a key on Id. It returns the foreign key after wiring navigations on both
        /// ends.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(
            global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade means deleting a job also deletes its payload. Required means JobId must
            // point at an existing job. Unique together with requiredDependent marks a strict
            // one-to-one in which the job side also expects its payload.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("JobId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: true,
                required: true,
                requiredDependent: true);

            // Job is navigable from the payload and is stored through the _job field.
            declaringEntityType.AddNavigation("Job",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdatePayload).GetProperty("Job", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdatePayload).GetField("_job", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // The inverse navigation sits on the principal, so this method also changes
            // ServerUpdateJob's metadata and not only the payload's.
            principalEntityType.AddNavigation("Payload", runtimeForeignKey, onDependent: false, typeof(global::LordaLin.Imms.Data.Entities.ServerUpdatePayload), 
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetProperty("Payload", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ServerUpdateJob).GetField("_payload", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Call this after Create. The null values leave function, schema, SQL query and view
        /// mappings unset, so the type maps only to the table.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Rows live in a table named exactly ServerUpdatePayload; renaming the class does not
            // change this name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "ServerUpdatePayload");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
