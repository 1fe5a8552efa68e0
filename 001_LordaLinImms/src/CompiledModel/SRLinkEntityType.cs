/*
 * Describes, for an Entity Framework Core runtime model, how the SRLink entity maps to storage: a
 * link row with a key, two nullable references to SR rows, a nullable reference to an SRLinkType
 * row, and sync and UUID columns. Create registers the entity type with its seven properties, its
 * primary key and four indexes, and returns it. CreateForeignKey1, CreateForeignKey2 and
 * CreateForeignKey3 look properties up by name on that returned type, so Create must run before
 * them, and SR and SRLinkType must already hold an Id key. CreateAnnotations then sets the
 * relational table mapping.
 */
namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The EF Core internal attribute marks the class as framework infrastructure rather than an
    /// API for application code.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1192:String literals should not be duplicated", Justification = "Generated code.")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S125:Sections of code should not be commented out", Justification = "Generated code.")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S1451:Track uses of \"TODO\" tags", Justification = "Generated code.")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("csharpsquid", "S125:Sections of code should not be commented out", Justification = "<Pending>")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("csharpsquid", "S1451:Track uses of \"TODO\" tags", Justification = "<Pending>")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("csharpsquid", "S1192:String literals should not be duplicated", Justification = "<Pending>")]
    public class SRLinkEntityType
    {
        /// <summary>
        /// The counts passed below size the type's metadata and match what this method and the
        /// foreign key methods add: seven properties, three navigations declared on SRLink, three
        /// foreign keys, four indexes and one key. baseEntityType stays null unless a caller places
        /// SRLink under another entity type in the model.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // With this change tracking strategy, SRLink instances must raise property changing
            // and changed notifications. EF Core reacts to those events instead of comparing
            // snapshots, and it still keeps original values.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.SRLink",
                typeof(global::LordaLin.Imms.Data.Entities.SRLink),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 7,
                navigationCount: 3,
                foreignKeyCount: 3,
                unnamedIndexCount: 4,
                keyCount: 1);

            // Id comes from the DataEntity base and is read and written through its private field
            // id. The value 0 is the sentinel for unset: a new SRLink with Id 0 gets its key from
            // the store on insert, while one with Id 7 is inserted with 7. Changing Id on an
            // entity that has already been saved throws.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                sentinel: (long)0);

            // FromId, ToId and TypeId are declared on the generic EntityLink base closed over SR,
            // SR and SRLinkType, and are accessed through the auto-property backing fields. All
            // three are nullable, so a link can be saved with any end missing.
            var fromId = runtimeEntityType.AddProperty(
                "FromId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLink<global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SRLinkType>).GetProperty("FromId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLink<global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SRLinkType>).GetField("<FromId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);

            // SyncId is nullable and carries the unique index added further down.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);

            // SyncStatus is not nullable. Its sentinel is taken from the provider value 0, so the
            // enum value that converts to 0 in the store counts as not set.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly))
                .SetSentinelFromProviderValue(0);

            // Same shape as FromId; this is the column that CreateForeignKey2 binds to.
            var toId = runtimeEntityType.AddProperty(
                "ToId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLink<global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SRLinkType>).GetProperty("ToId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLink<global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SRLinkType>).GetField("<ToId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);

            // CreateForeignKey3 binds this column to the SRLinkType key.
            var typeId = runtimeEntityType.AddProperty(
                "TypeId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLink<global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SRLinkType>).GetProperty("TypeId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLink<global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SRLinkType>).GetField("<TypeId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true);

            // Uuid maps to the field _uuid rather than to an auto-property backing field, and by
            // default EF Core reads and writes through that field. Its length is capped at 36
            // characters, which relational providers use to size the column.
            var uuid = runtimeEntityType.AddProperty(
                "Uuid",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLink<global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SRLinkType>).GetProperty("Uuid", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLink<global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SRLinkType>).GetField("_uuid", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                nullable: true,
                maxLength: 36);

            // Id alone forms the primary key, which the keyCount of 1 in Create accounts for.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            runtimeEntityType.SetPrimaryKey(key);

            // Non-unique indexes on FromId, ToId and TypeId back lookups along each foreign key,
            // such as finding all links that start at a given SR.
            var index = runtimeEntityType.AddIndex(
                new[] { fromId });

            // Because this index is unique, two SRLink rows cannot share a non-null SyncId. How
            // several null values are treated depends on the database.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // Supports finding the links that end at a given SR, which is what ToLinks returns.
            var index1 = runtimeEntityType.AddIndex(
                new[] { toId });

            // Supports finding all links of one SRLinkType.
            var index2 = runtimeEntityType.AddIndex(
                new[] { typeId });

            // The returned entity type is the declaringEntityType that the foreign key methods and
            // CreateAnnotations expect.
            return runtimeEntityType;
        }

        /// <summary>
        /// Wires FromId to the Id key of principalEntityType, which the navigation types show is
        /// SR. FindProperty and FindKey resolve by name, so this call depends on Create having
        /// added FromId and on the principal already holding its Id key.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // The relationship is optional and cascades on delete: deleting an SR also deletes
            // every SRLink whose FromId points at it. A link with a null FromId has no principal
            // at all.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FromId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // From is the reference on the link side and FromLinks is the collection on SR. Both
            // are tied to the same foreign key, so EF Core fixes up one side when the other
            // changes. Neither is loaded automatically; queries must include them or load them
            // explicitly.
            var from = declaringEntityType.AddNavigation("From",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SR),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLink<global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SRLinkType>).GetProperty("From", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLink<global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SRLinkType>).GetField("_from", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // On SR the collection is backed by the field fromLinks.
            var fromLinks = principalEntityType.AddNavigation("FromLinks",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.SRLink>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SR).GetProperty("FromLinks", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SR).GetField("fromLinks", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);
            // Returned so the caller can keep the key in the model.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Mirrors CreateForeignKey1 for the other end of the link: ToId, the To reference and the
        /// ToLinks collection on SR. Because both keys target SR, one SR can start some links and
        /// end others, and the metadata also allows a link from an SR to itself.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey2(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // This key also cascades, so deleting one SR removes the links that end at it as well
            // as those that start there, emptying both of its collections.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ToId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // To lives on the EntityLink base with the field _to; the lookup includes non-public
            // members.
            var to = declaringEntityType.AddNavigation("To",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SR),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLink<global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SRLinkType>).GetProperty("To", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLink<global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SRLinkType>).GetField("_to", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);

            // ToLinks on SR collects the links whose ToId equals that SR's Id; for example, the SR
            // with Id 4 lists every link with ToId 4.
            var toLinks = principalEntityType.AddNavigation("ToLinks",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.SRLink>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SR).GetProperty("ToLinks", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SR).GetField("toLinks", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Connects TypeId to the Id key of SRLinkType. Only the dependent-side navigation Type is
        /// added, so SRLinkType gets no collection of its links here.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey3(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Deleting an SRLinkType cascades to every SRLink of that type.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TypeId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                required: false);

            // Type reads and writes through the field _type and is not loaded automatically.
            var type = declaringEntityType.AddNavigation("Type",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SRLinkType),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLink<global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SRLinkType>).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.EntityLink<global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SR, global::LordaLin.Imms.Data.Entities.SRLinkType>).GetField("_type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                eagerLoaded: false);
            return runtimeForeignKey;
        }

        /// <summary>
        /// The annotation names are the relational provider's metadata keys; a null value leaves
        /// that setting unset, so its default applies.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // No function, view, SQL query or view schema is set, so SRLink maps to a plain table.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // With a null schema the table goes in the default schema of the database or model.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is SRLink, the same as the CLR type name.
            runtimeEntityType.AddAnnotation("Relational:TableName", "SRLink");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
