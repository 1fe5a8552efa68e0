/*
 * Describes the ImmsEntityUpdate entity to Entity Framework Core as fixed runtime metadata, so its
 * model does not have to be worked out by conventions when the context starts. Create registers
 * the entity type on a RuntimeModel with thirteen scalar properties and eleven single-column
 * indexes, then returns the RuntimeEntityType that the other methods work on. Each
 * CreateForeignKeyN takes that same instance plus one principal entity type, links one nullable Id
 * column to the principal's Id key, and adds the navigation property that follows it.
 * CreateAnnotations then maps the type to the EntityUpdate table. Create must run before the
 * foreign-key methods, because they look up its columns by name.
 */
namespace LordaLin.Imms.CompiledModel
{
    using System;
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;

    /// <summary>
    /// The attribute marks the class as Entity Framework Core internal API, meant to be called from
    /// model-building code rather than from application code.
    /// </summary>
    [EntityFrameworkInternal]
    public class ImmsEntityUpdateEntityType
    {
        /// <summary>
        /// Takes the model to add to and an optional base type; with baseEntityType left null the
        /// type is added without a base in its hierarchy. Returns the new type so callers can pass
        /// the same instance into the foreign-key and annotation methods below.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // Registers the CLR type under its full name. The DTYPE discriminator with value
            // ImmsEntityUpdate tells rows of this type apart from rows of its five derived types.
            // With this change-tracking strategy, EF relies on INotifyPropertyChanging and
            // INotifyPropertyChanged raised by the entity to detect edits, and still records
            // original values. The property, foreign-key and unnamed-index counts of 13, 11 and 11
            // match the AddProperty, CreateForeignKey and AddIndex calls in this class.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.ImmsEntityUpdate",
                typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                discriminatorProperty: "DTYPE",
                discriminatorValue: "ImmsEntityUpdate",
                derivedTypesCount: 5,
                propertyCount: 13,
                navigationCount: 15,
                foreignKeyCount: 11,
                unnamedIndexCount: 11);

            // AssetId is a nullable long whose null sentinel means no asset is linked;
            // CreateForeignKey1 finds it by this exact name. Field access mode makes EF read and
            // write the auto-property's backing field directly, so accessor logic is skipped
            // during materialization and change tracking. DeclaredOnly limits both reflection
            // lookups to members declared on ImmsEntityUpdate itself, so if the property or field
            // moved to a base class the lookup would return null.
            var assetId = runtimeEntityType.AddProperty(
                "AssetId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "AssetId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "<AssetId>k__BackingField",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // AutoProcessorId follows the same pattern; CreateForeignKey2 looks it up by this
            // name, so renaming one without the other breaks that lookup.
            var autoProcessorId = runtimeEntityType.AddProperty(
                "AutoProcessorId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "AutoProcessorId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "<AutoProcessorId>k__BackingField",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // DeviceBuildId is the only nullable int here and, unlike the Id columns around it,
            // gets no index and no foreign key in this class. Its backing field is the named field
            // deviceBuildId, so the property has its own accessors, which EF bypasses under Field
            // access.
            var deviceBuildId = runtimeEntityType.AddProperty(
                "DeviceBuildId",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "DeviceBuildId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "deviceBuildId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // DeviceId backs the Device relationship built in CreateForeignKey3 and gets its own
            // index below.
            var deviceId = runtimeEntityType.AddProperty(
                "DeviceId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "DeviceId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "<DeviceId>k__BackingField",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // FormDataId is matched by CreateForeignKey4, whose navigation targets WorkFormData
            // rather than a type named after the column.
            var formDataId = runtimeEntityType.AddProperty(
                "FormDataId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "FormDataId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "<FormDataId>k__BackingField",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // InvoiceId pairs with CreateForeignKey5; a null value means the update refers to no
            // invoice.
            var invoiceId = runtimeEntityType.AddProperty(
                "InvoiceId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "InvoiceId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "<InvoiceId>k__BackingField",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // LocationId pairs with CreateForeignKey6, one of the relationships that cascades
            // deletes.
            var locationId = runtimeEntityType.AddProperty(
                "LocationId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "LocationId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "<LocationId>k__BackingField",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // PriorityId pairs with CreateForeignKey7, where deleting the priority clears this
            // column instead of removing the update.
            var priorityId = runtimeEntityType.AddProperty(
                "PriorityId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "PriorityId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "<PriorityId>k__BackingField",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // SrId pairs with CreateForeignKey8, the only relationship in this class that also
            // gets an inverse collection on its principal.
            var srId = runtimeEntityType.AddProperty(
                "SrId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "SrId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "<SrId>k__BackingField",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // TaskId pairs with CreateForeignKey9, whose navigation is typed as ImmsTask.
            var taskId = runtimeEntityType.AddProperty(
                "TaskId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "TaskId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "<TaskId>k__BackingField",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // TriggerUpdateId pairs with CreateForeignKey10, which links one update to another
            // update typed as EntityUpdate.
            var triggerUpdateId = runtimeEntityType.AddProperty(
                "TriggerUpdateId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "TriggerUpdateId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "<TriggerUpdateId>k__BackingField",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // Type holds a nullable EntityUpdateType enum in memory but declares string as its
            // provider type, so the stored column carries text and a conversion between enum
            // values and strings has to be in place for reads and writes. Its backing field is the
            // named field type, which EF uses directly under Field access.
            var type = runtimeEntityType.AddProperty(
                "Type",
                typeof(global::LordaLin.Imms.Client.EntityUpdateType?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "Type",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "type",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string),
                sentinel: null);

            // WtId is the last foreign-key column, matched by CreateForeignKey11.
            var wtId = runtimeEntityType.AddProperty(
                "WtId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "WtId",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "<WtId>k__BackingField",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // One unnamed single-column index is added per foreign-key column, eleven in all, so
            // finding updates by any linked entity can use an index; DeviceBuildId and Type get
            // none.
            var assetIndex = runtimeEntityType.AddIndex(
                new[] { assetId });

            var index = runtimeEntityType.AddIndex(
                new[] { autoProcessorId });

            var index0 = runtimeEntityType.AddIndex(
                new[] { deviceId });

            var index1 = runtimeEntityType.AddIndex(
                new[] { formDataId });

            // Each index is built from the property object returned by AddProperty above, so the
            // property must be added before its index.
            var index2 = runtimeEntityType.AddIndex(
                new[] { invoiceId });

            var index3 = runtimeEntityType.AddIndex(
                new[] { locationId });

            var index4 = runtimeEntityType.AddIndex(
                new[] { priorityId });

            var index5 = runtimeEntityType.AddIndex(
                new[] { srId });

            var index6 = runtimeEntityType.AddIndex(
                new[] { taskId });

            var index7 = runtimeEntityType.AddIndex(
                new[] { triggerUpdateId });

            // The WtId index is the eleventh, matching the unnamedIndexCount of 11 passed to
            // AddEntityType.
            var index8 = runtimeEntityType.AddIndex(
                new[] { wtId });

            // The type is returned without foreign keys or annotations; the later calls add those
            // and need this instance to do so.
            return runtimeEntityType;
        }

        /// <summary>
        /// Links AssetId to the Asset principal's Id key. Both arguments must already be built:
        /// declaringEntityType by Create, so FindProperty finds AssetId, and principalEntityType
        /// with a key made of exactly its Id property, which FindKey asks for.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade means deleting an asset also deletes the updates that point to it; required
            // false keeps the relationship optional, so a null AssetId is valid.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AssetId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // onDependent true puts the navigation on ImmsEntityUpdate, pointing from the update
            // to its asset; PreferField lets EF use the asset field where it can instead of the
            // property.
            var asset = declaringEntityType.AddNavigation("Asset",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Asset),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "Asset",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "asset",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            // The navigation is already attached to the declaring type, so only the foreign key is
            // handed back to the caller.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Same shape as the asset relationship, for AutoProcessorId, but with a different delete
        /// rule.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey2(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull: deleting an auto processor leaves its updates in place and clears their
            // AutoProcessorId. For example, removing processor 7 turns AutoProcessorId 7 into null
            // on each update that referred to it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("AutoProcessorId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // AutoProcessor navigation on the update; no inverse collection on AutoProcessor is
            // declared in this method.
            var autoProcessor = declaringEntityType.AddNavigation("AutoProcessor",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.AutoProcessor),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "AutoProcessor",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "autoProcessor",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links DeviceId to the Device principal's Id key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey3(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // With Cascade and required false, the link may be absent, but once set, deleting the
            // device removes the update rows that point to it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DeviceId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            // Device navigation, read and written through the device field where available.
            var device = declaringEntityType.AddNavigation("Device",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Device),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "Device",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "device",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links FormDataId to a WorkFormData principal.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey4(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull keeps the update when its form data is deleted, clearing FormDataId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("FormDataId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // The navigation name FormData differs from its target type WorkFormData; EF binds it
            // through the name and reflection members given here, not through the type name.
            var formData = declaringEntityType.AddNavigation("FormData",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WorkFormData),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "FormData",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "formData",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links InvoiceId to the Invoice principal's Id key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey5(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade: deleting an invoice deletes the updates that refer to it; required false
            // still allows updates with no invoice.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("InvoiceId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                required: false);

            var invoice = declaringEntityType.AddNavigation("Invoice",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Invoice),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "Invoice",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "invoice",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links LocationId to the Location principal's Id key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey6(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Cascade delete, as for the asset, device and invoice relationships; the required
            // argument is not passed here.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("LocationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade);

            var location = declaringEntityType.AddNavigation("Location",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Location),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "Location",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "location",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links PriorityId to the Priority principal's Id key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey7(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull: deleting a priority clears PriorityId on its updates and keeps the updates.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PriorityId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var priority = declaringEntityType.AddNavigation("Priority",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.Priority),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "Priority",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "priority",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links SrId to the SR principal and, unlike the other foreign-key methods here, also adds
        /// the inverse side.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey8(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull: deleting an SR keeps its updates and clears their SrId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("SrId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            // Sr navigation from the update to its SR.
            var sr = declaringEntityType.AddNavigation("Sr",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.SR),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "Sr",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "sr",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            // onDependent false places AllUpdates on the SR principal as a collection of
            // ImmsEntityUpdate, so an SR can reach every update linked through SrId. The
            // reflection lookups target SR rather than ImmsEntityUpdate, and DeclaredOnly means
            // the AllUpdates property and allUpdates field must be declared on SR itself.
            var allUpdates = principalEntityType.AddNavigation("AllUpdates",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate>),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.SR).GetProperty(
                    "AllUpdates",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.SR).GetField(
                    "allUpdates",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            // Both navigations of this relationship now exist, one on each side.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Links TaskId to the principal whose navigation type is ImmsTask.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey9(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull: deleting a task clears TaskId on its updates and keeps them.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TaskId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var task = declaringEntityType.AddNavigation("Task",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.ImmsTask),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "Task",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "task",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links TriggerUpdateId to a principal whose navigation type is EntityUpdate, so an update
        /// can point at the update that triggered it.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey10(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull: deleting the triggering update clears TriggerUpdateId on the updates it
            // triggered, so deletes do not run on down a chain of triggered updates.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("TriggerUpdateId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var triggerUpdate = declaringEntityType.AddNavigation("TriggerUpdate",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.EntityUpdate),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "TriggerUpdate",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "triggerUpdate",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Links WtId to the WT principal, the last of the eleven foreign keys.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey11(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // SetNull: deleting that WT keeps its updates and clears their WtId.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("WtId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.SetNull);

            var wt = declaringEntityType.AddNavigation("Wt",
                runtimeForeignKey,
                onDependent: true,
                typeof(global::LordaLin.Imms.Data.Entities.WT),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetProperty(
                    "Wt",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ImmsEntityUpdate).GetField(
                    "wt",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.PreferField);

            return runtimeForeignKey;
        }

        /// <summary>
        /// Adds the relational mapping annotations to the type produced by Create.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // A null function name, schema, SQL query, view name and view schema mean the type is
            // not mapped to a function, a raw SQL query or a view, and no explicit schema is set,
            // so the provider's default schema applies.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Maps the type to the EntityUpdate table rather than to a table named after the class
            // ImmsEntityUpdate; the DTYPE discriminator set in Create is the column that tells its
            // row types apart.
            runtimeEntityType.AddAnnotation("Relational:TableName", "EntityUpdate");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
