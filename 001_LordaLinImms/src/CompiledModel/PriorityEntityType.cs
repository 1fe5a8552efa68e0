/*
 * Describes the Priority entity to Entity Framework Core as ready-built runtime metadata, built by
 * explicit calls on a RuntimeModel. Create registers the entity type with its 44 mapped
 * properties, a primary key on Id and three unnamed indexes, and maps every property to a backing
 * field. CreateForeignKey1 then ties ContractId to the Id key of the Contract type and adds a
 * navigation on each side, and CreateAnnotations maps the type to the Priority table. The calls
 * depend on order: Create must have run on this type, and the Contract type must exist with its Id
 * key, before CreateForeignKey1 looks both up by name.
 */
namespace LordaLin.Imms.CompiledModel
{
    /// <summary>
    /// The class holds only static methods and keeps no state of its own. The attribute marks it as
    /// Entity Framework Core internal API, so its methods are meant to be called while the model is
    /// being assembled, not from application code.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class PriorityEntityType
    {
        /// <summary>
        /// Adds the Priority entity type to the given RuntimeModel and returns it, so the caller
        /// can pass the same object to CreateForeignKey1 and CreateAnnotations. baseEntityType
        /// defaults to null, which leaves Priority without a base entity type in the model even
        /// though Id, SyncId and SyncStatus are declared on the DataEntity class. A null model is
        /// not checked here, so the first call on it throws a NullReferenceException.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
        {
            // Four of the counts passed here match what this class adds: 44 AddProperty calls, one
            // foreign key from CreateForeignKey1, three AddIndex calls without names and one
            // AddKey. Keep them in step whenever a member is added or removed. The change tracking
            // strategy has EF rely on the entity raising property changing and changed
            // notifications instead of comparing snapshots, while it still keeps original values.
            // Priority therefore has to raise both notifications for each mapped property, or EF
            // does not see the edits.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Priority",
                typeof(global::LordaLin.Imms.Data.Entities.Priority),
                baseEntityType,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 44,
                navigationCount: 2,
                foreignKeyCount: 1,
                unnamedIndexCount: 3,
                keyCount: 1);

            // Id, SyncId and SyncStatus are declared on DataEntity, not on Priority. Because the
            // lookups pass DeclaredOnly, the reflection has to target DataEntity, since the same
            // call on Priority would return null. The store generates Id on insert, and the
            // sentinel 0L means not yet assigned, so a new Priority left at 0 receives its key
            // from the database. afterSaveBehavior Throw makes SaveChanges fail if the key of a
            // saved row is later modified.
            var id = runtimeEntityType.AddProperty(
                "Id",
                typeof(long),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);
            // This is the first of eight groups of four nullable int properties, one property for
            // each pairing of Real or Work with Threshold or Warning. The groups are Acknowledge,
            // InitialResponse, Metric5 to Metric8, OnSite and Resolution, 32 properties in all.
            // Because each is int?, an unset value is stored and read back as NULL, not 0, so code
            // that reads them has to allow for null.
            runtimeEntityType.AddProperty(
                "AcknowledgeRealThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("AcknowledgeRealThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("acknowledgeRealThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // Field access mode means EF reads and writes the private field acknowledgeRealWarning
            // directly and skips the property accessors. Any logic in the getter or setter, such
            // as raising the change notifications, therefore does not run when EF loads or saves a
            // row.
            runtimeEntityType.AddProperty(
                "AcknowledgeRealWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("AcknowledgeRealWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("acknowledgeRealWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // The field name is the property name in lower camel case, as for the other members.
            // The null-forgiving operator after GetField does no check at runtime, so if the field
            // is renamed in Priority, null is passed on to AddProperty.
            runtimeEntityType.AddProperty(
                "AcknowledgeWorkThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("AcknowledgeWorkThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("acknowledgeWorkThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // This property closes the Acknowledge group. The same four-part shape begins again
            // with InitialResponse after Color, ContractId, Description and Disabled, because the
            // properties after Id are added in name order.
            runtimeEntityType.AddProperty(
                "AcknowledgeWorkWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("AcknowledgeWorkWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("acknowledgeWorkWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // Color is a plain int without the nullable flag, so the column is required and every
            // row carries a value. Its sentinel of 0 equals the default of int, so to EF a Color
            // that was never assigned looks the same as one set to 0 on purpose.
            runtimeEntityType.AddProperty(
                "Color",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Color", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("color", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0);
            // ContractId is kept in a variable because the index on ContractId and the index on
            // PriorityEnum and ContractId below both use it, and CreateForeignKey1 finds it again
            // by name. Its field is the hidden backing field of an auto-implemented property. If
            // ContractId becomes a property with a hand-written field, this lookup has to use that
            // field's name. Since the type is long?, a Priority can exist without a Contract.
            var contractId = runtimeEntityType.AddProperty(
                "ContractId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("ContractId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("<ContractId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // Description is a nullable string limited to 8000 characters. The limit is stored in
            // the metadata, where it guides the column type the provider chooses. Nothing in this
            // class shortens a longer value before it is saved.
            runtimeEntityType.AddProperty(
                "Description",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("description", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                maxLength: 8000);
            // Disabled is a required bool with sentinel false, so a Priority that never sets it is
            // treated the same as one explicitly enabled.
            runtimeEntityType.AddProperty(
                "Disabled",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Disabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("disabled", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);
            // The InitialResponse group starts here, with the same nullable int shape and direct
            // field access as the Acknowledge group.
            runtimeEntityType.AddProperty(
                "InitialResponseRealThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("InitialResponseRealThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("initialResponseRealThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "InitialResponseRealWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("InitialResponseRealWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("initialResponseRealWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // The Work variants sit next to the Real ones in each group, and all eight groups use
            // the same setup, so a change to the mapping of one property usually has to be
            // repeated across all 32.
            runtimeEntityType.AddProperty(
                "InitialResponseWorkThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("InitialResponseWorkThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("initialResponseWorkThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "InitialResponseWorkWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("InitialResponseWorkWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("initialResponseWorkWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // LastModified passes through DateTimeValueConverter between the DateTime? held in
            // memory and the value stored in the column. EF does not hand null to a value
            // converter by default, so a null LastModified is written as NULL without the
            // converter running.
            runtimeEntityType.AddProperty(
                "LastModified",
                typeof(global::System.DateTime?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("LastModified", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("lastModified", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                valueConverter: new global::LordaLin.Imms.Data.DateTimeValueConverter());
            // Metric5 begins the four numbered metric groups, Metric5 to Metric8. Each group has
            // the same four Real and Work, Threshold and Warning members as the named groups.
            runtimeEntityType.AddProperty(
                "Metric5RealThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric5RealThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric5RealThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Metric5RealWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric5RealWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric5RealWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Metric5WorkThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric5WorkThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric5WorkThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Metric5WorkWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric5WorkWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric5WorkWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // The Metric6 group repeats the Metric5 layout: nullable int, direct field access and
            // no sentinel, because a null value already means unset.
            runtimeEntityType.AddProperty(
                "Metric6RealThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric6RealThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric6RealThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Metric6RealWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric6RealWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric6RealWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Metric6WorkThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric6WorkThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric6WorkThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Metric6WorkWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric6WorkWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric6WorkWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // The Metric7 group uses the same shape. Its field names follow the pattern metric7
            // plus the suffix, and reflection must find each of them on Priority.
            runtimeEntityType.AddProperty(
                "Metric7RealThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric7RealThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric7RealThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Metric7RealWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric7RealWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric7RealWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Metric7WorkThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric7WorkThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric7WorkThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Metric7WorkWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric7WorkWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric7WorkWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // The Metric8 group is the last of the numbered metric groups. A new metric group
            // would need four more AddProperty calls and the propertyCount above raised by four.
            runtimeEntityType.AddProperty(
                "Metric8RealThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric8RealThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric8RealThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Metric8RealWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric8RealWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric8RealWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Metric8WorkThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric8WorkThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric8WorkThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "Metric8WorkWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Metric8WorkWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("metric8WorkWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // Multiplier is a nullable int outside the threshold groups, so it has no default and
            // reads back as null when it was never stored.
            runtimeEntityType.AddProperty(
                "Multiplier",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Multiplier", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("multiplier", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // Name is a nullable string with no maxLength, unlike Description. Its column size is
            // left to the provider's default for strings.
            runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("name", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // The OnSite group follows the same four-part nullable int pattern as the other
            // threshold groups.
            runtimeEntityType.AddProperty(
                "OnSiteRealThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("OnSiteRealThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("onSiteRealThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "OnSiteRealWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("OnSiteRealWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("onSiteRealWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "OnSiteWorkThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("OnSiteWorkThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("onSiteWorkThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "OnSiteWorkWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("OnSiteWorkWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("onSiteWorkWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // PriorityEnum is a nullable enum in memory, but providerPropertyType makes its stored
            // form a string, so the column holds text, not the enum's numeric value. The variable
            // is kept because the composite index below lists it as its first column.
            var priorityEnum = runtimeEntityType.AddProperty(
                "PriorityEnum",
                typeof(global::LordaLin.Imms.Client.PriorityEnum?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("PriorityEnum", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("priorityEnum", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));
            // PriorityNum is a required int with sentinel 0, handled like Color. Neither it nor
            // PriorityEnum is tied to the other by anything in this mapping.
            runtimeEntityType.AddProperty(
                "PriorityNum",
                typeof(int),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("PriorityNum", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("priorityNum", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: 0);
            // The Resolution group is the last of the eight four-part threshold groups. It ends
            // the Priority-declared properties before the two DataEntity members.
            runtimeEntityType.AddProperty(
                "ResolutionRealThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("ResolutionRealThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("resolutionRealThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "ResolutionRealWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("ResolutionRealWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("resolutionRealWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // The Work variants of Resolution keep the same nullable int and field access setup as
            // the other 30 threshold properties.
            runtimeEntityType.AddProperty(
                "ResolutionWorkThreshold",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("ResolutionWorkThreshold", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("resolutionWorkThreshold", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            runtimeEntityType.AddProperty(
                "ResolutionWorkWarning",
                typeof(int?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("ResolutionWorkWarning", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("resolutionWorkWarning", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // SyncId is a nullable long declared on DataEntity, so its lookup targets DataEntity
            // for the same DeclaredOnly reason as Id. It is kept in a variable for the unique
            // index below.
            var syncId = runtimeEntityType.AddProperty(
                "SyncId",
                typeof(long?),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true);
            // SyncStatus is a required DataSyncStatus enum from DataEntity. Its sentinel is given
            // as the provider value 0 and converted back into the enum, so the member stored as 0
            // is the one EF treats as not set.
            runtimeEntityType.AddProperty(
                "SyncStatus",
                typeof(global::LordaLin.Imms.Data.DataSyncStatus),
                propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!,
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field).SetSentinelFromProviderValue(0);

            // The primary key is the single column Id. The key object must be created with AddKey
            // first, because SetPrimaryKey takes the object that call returns.
            var key = runtimeEntityType.AddKey(
                new[] { id });
            // After this call the model identifies each tracked Priority by Id. Two tracked
            // instances with the same non-zero Id in one context conflict.
            runtimeEntityType.SetPrimaryKey(key);

            // A plain, non-unique index on ContractId, the foreign key column, which supports
            // finding the priorities that belong to one contract.
            var index = runtimeEntityType.AddIndex(
                new[] { contractId });

            // The unique index on SyncId makes the database reject a second Priority carrying the
            // same SyncId value when changes are saved.
            var index0 = runtimeEntityType.AddIndex(
                new[] { syncId },
                unique: true);

            // A composite, non-unique index with PriorityEnum first and ContractId second. Column
            // order matters: it helps queries that filter on PriorityEnum, or on both columns, but
            // not on ContractId alone, which the separate index above covers.
            var index1 = runtimeEntityType.AddIndex(
                new[] { priorityEnum, contractId });

            // The type is returned complete except for its foreign key, navigations and table
            // mapping, which CreateForeignKey1 and CreateAnnotations add later.
            return runtimeEntityType;
        }

        /// <summary>
        /// declaringEntityType must be the Priority type returned by Create, and
        /// principalEntityType the Contract type. The method finds ContractId and Contract's key on
        /// Id by name, and the null-forgiving operators do no check at runtime, so a missing
        /// property or key passes null on instead of failing right away.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // Cascade delete means that deleting a Contract also deletes the Priority rows whose
            // ContractId points at it, not just clearing their ContractId. This holds even though
            // ContractId is nullable and the relationship is therefore optional.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ContractId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);

            // Adds Priority.Contract on the dependent side, backed by the private field contract.
            // Because of field access mode, EF sets that field directly when it fixes up the
            // relationship.
            declaringEntityType.AddNavigation("Contract", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.Contract), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetProperty("Contract", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!, fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Priority).GetField("contract", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!, propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);
            // Adds Contract.Priorities on the principal side as an ICollection of Priority, backed
            // by the field priorities on Contract. Both navigations share runtimeForeignKey, so EF
            // treats setting a Priority's Contract and adding it to that Contract's Priorities as
            // the same link and updates the other side during fixup.
            principalEntityType.AddNavigation("Priorities", runtimeForeignKey, onDependent: false, typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.Priority>), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.Contract).GetProperty("Priorities", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!, fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.Contract).GetField("priorities", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly)!, propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field);

            // The foreign key is returned so the caller can refer to the relationship after both
            // navigations are attached.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping for the Priority type. It takes the entity type returned by
        /// Create and adds only annotations, so it does not depend on CreateForeignKey1 having run.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            // A null function name, together with the null SQL query and view annotations below,
            // maps Priority to a table, not to a database function, a raw SQL query or a view.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            // A null schema leaves the table in whatever default schema the database connection or
            // model uses.
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // The table name is the singular Priority. Changing it makes EF query and write a
            // different table without any change to the entity class.
            runtimeEntityType.AddAnnotation("Relational:TableName", "Priority");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
