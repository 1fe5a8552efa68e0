/*
 * Registers the Entity Framework Core runtime metadata for the SRInitialSymptom entity: seven
 * properties, a primary key on Id, five indexes, three foreign keys with their navigations, and
 * the relational annotations that map it to a table. Each row links an SR, an InitialDeviceIssue
 * and a Symptom, and a unique index stops the same three ids from appearing together twice. Create
 * must run before the CreateForeignKey methods, because those methods look up this type's
 * properties by name. Each principal type passed to them must already have its Id key registered.
 * CreateAnnotations adds the table name with no schema, view, function or SQL query.
 */
namespace LordaLin.Imms.CompiledModel
{
    [Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class SRInitialSymptomEntityType
    {
        /// <summary>
        /// Adds the entity type to the model, fills in its properties, key and indexes, and returns
        /// it so the foreign key and annotation methods can be called on it; baseEntityType stays
        /// null when the type has no mapped base type.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // The counts must match what is added afterwards: seven properties, one key, five
            // indexes, three foreign keys, and three navigations on this type (the two collection
            // navigations are added to the principal types instead). The tracking strategy means
            // the entity must raise property-changing and property-changed notifications, and EF
            // still keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRInitialSymptom",
                typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom),
                baseEntityType,
                changeTrackingStrategy: Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 3,
                foreignKeyCount: 3,
                unnamedIndexCount: 5,
                keyCount: 1);

            // Id is declared on the DataEntity base class and accessed through its private field
            // id. Sentinel 0 with ValueGenerated.OnAdd means an entity with Id 0 is treated as new
            // and gets a store-generated key on insert. PropertySaveBehavior.Throw makes any
            // change to Id after saving throw.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: 0L);
            // This and the next two properties hold the foreign keys for the three parents; each
            // is a nullable long stored in its auto-property backing field, and null means that
            // parent is not set.
            var initialDeviceIssueId = runtimeEntityType.AddProperty(
                "InitialDeviceIssueId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom).GetProperty("InitialDeviceIssueId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom).GetField("<InitialDeviceIssueId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            var srId = runtimeEntityType.AddProperty(
                "SrId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom).GetProperty("SrId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom).GetField("<SrId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            var symptomId = runtimeEntityType.AddProperty(
                "SymptomId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom).GetProperty("SymptomId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom).GetField("<SymptomId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            // SyncId and SyncStatus come from DataEntity, like Id, and are read through that
            // class's private fields rather than through SRInitialSymptom members.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);
            var syncStatus = runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));
            // The sentinel is given as a provider value, so EF treats a SyncStatus that stores as
            // 0 as not set.
            syncStatus.SetSentinelFromProviderValue((object)0);
            // Uuid is a nullable string of at most 36 characters, which fits the hyphenated text
            // form of a GUID (32 hex digits plus 4 hyphens).
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom).GetField("uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 36);

            // The single-column key on Id is also the key that other entity types' foreign keys
            // find with FindKey on Id.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique lookup indexes on InitialDeviceIssueId and on SymptomId. SrId gets no
            // index of its own because the composite index below starts with SrId and can serve
            // lookups by SrId alone.
            var index = runtimeEntityType.AddIndex(
                new[] { initialDeviceIssueId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { symptomId });

            // SyncId must be unique across rows, so two rows cannot carry the same sync
            // identifier.
            var index1 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Uuid is also unique, which lets a row be found by Uuid alone.
            var index2 = runtimeEntityType.AddIndex(
                new[] { uuid },
                unique: true);

            // The unique composite index on SrId, InitialDeviceIssueId and SymptomId stops the
            // same SR, device issue and symptom from being linked by two rows; the column order
            // puts SrId first.
            var index3 = runtimeEntityType.AddIndex(
                new[] { srId, initialDeviceIssueId, symptomId },
                unique: true);

            return runtimeEntityType;
        }

        /// <summary>
        /// Links InitialDeviceIssueId to the Id key of the principal type, which must be
        /// InitialDeviceIssue with its key already added. Cascade delete means deleting an
        /// InitialDeviceIssue also deletes its SRInitialSymptom rows.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InitialDeviceIssueId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
            // Reference navigation on the dependent side, read and written through the private
            // field initialDeviceIssue.
            declaringEntityType.AddNavigation("InitialDeviceIssue",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.InitialDeviceIssue),
                typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom).GetProperty("InitialDeviceIssue", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom).GetField("initialDeviceIssue", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // Inverse collection on InitialDeviceIssue, stored in its field symptoms; eagerLoaded
            // false means queries load it only when it is asked for.
            principalEntityType.AddNavigation("Symptoms",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.SRInitialSymptom>),
                typeof(global::LordaLin.Imms.Data.Entities.InitialDeviceIssue).GetProperty("Symptoms", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.InitialDeviceIssue).GetField("symptoms", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links SrId to the Id key of SR with cascade delete, so removing an SR removes its
        /// SRInitialSymptom rows. The same ordering rule applies: SR must already have its Id key
        /// registered.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
            // Reference navigation Sr on the dependent side, backed by the private field sr.
            declaringEntityType.AddNavigation("Sr",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SR),
                typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom).GetProperty("Sr", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom).GetField("sr", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            // Inverse collection InitialSymptoms on SR, backed by its field initialSymptoms and
            // not loaded automatically.
            principalEntityType.AddNavigation("InitialSymptoms",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<LordaLin.Imms.Data.Entities.SRInitialSymptom>),
                typeof(global::LordaLin.Imms.Data.Entities.SR).GetProperty("InitialSymptoms", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.SR).GetField("initialSymptoms", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links SymptomId to the Id key of Symptom with cascade delete. Only the dependent-side
        /// navigation is added, so Symptom has no collection of these rows; this is why the
        /// navigation count in Create is three.
        /// </summary>
        public static Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SymptomId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
            declaringEntityType.AddNavigation("Symptom",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Symptom),
                typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom).GetProperty("Symptom", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                typeof(global::LordaLin.Imms.Data.Entities.SRInitialSymptom).GetField("symptom", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping: rows live in the SRInitialSymptom table. The null schema
        /// leaves the table in the provider's default schema, and the null view, function and SQL
        /// query entries keep the entity mapped to the table alone.
        /// </summary>
        public static void CreateAnnotations(Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", @"SRInitialSymptom");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
