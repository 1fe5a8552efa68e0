/*
 * Describes, for Entity Framework Core's runtime model, how AuthenticationProviderProperty objects
 * map to the AuthenticationProviderProperty table: six scalar properties, a primary key on Id, two
 * unique indexes, a required many-to-one link to AuthenticationProvider and the relational
 * annotations. Create must run first, because CreateForeignKey1 looks up the ProviderId property
 * on the entity type that Create built. CreateForeignKey1 also needs the provider type to already
 * have its key on Id. It then wires the navigations on both sides: Provider on this type and the
 * Properties collection on the provider type. CreateAnnotations only adds table mapping data to an
 * existing entity type.
 */
namespace LordaLin.Imms.CompiledModel;

[global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
public class AuthenticationProviderPropertyEntityType
{
    public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType baseEntityType = null)
    {
        // The counts declare how many members the entity type will get, and they match what this
        // class adds: six properties, one key and two indexes here, plus the one foreign key and
        // the Provider navigation added in CreateForeignKey1. With this change tracking strategy,
        // EF Core relies on the entity raising property changing and changed notifications rather
        // than on snapshot comparison, and it still keeps original values.
        var runtimeEntityType = model.AddEntityType(
            "LordaLin.Imms.Data.Entities.AuthenticationProviderProperty",
            typeof(global::LordaLin.Imms.Data.Entities.AuthenticationProviderProperty),
            baseEntityType,
            changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
            propertyCount: 6,
            navigationCount: 1,
            foreignKeyCount: 1,
            unnamedIndexCount: 2,
            keyCount: 1);

        // Id is declared on the DataEntity base class, so both its property and its id field are
        // looked up on DataEntity with DeclaredOnly. The sentinel 0 marks an unset key, so an
        // entity added with Id 0 gets a generated value, while an Id of 42 is sent as given. Once
        // the entity is saved, any change to Id throws.
        var id = runtimeEntityType.AddProperty(
            "Id",
            typeof(long),
            propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("id", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAdd,
            beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
            sentinel: 0L);

        // Name has no nullable flag, so it maps to a required column, and together with ProviderId
        // it forms the second unique index below.
        var name = runtimeEntityType.AddProperty(
            "Name",
            typeof(string),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AuthenticationProviderProperty).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AuthenticationProviderProperty).GetField("name", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
            beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

        // ProviderId is an auto-property, so its backing field is reached by the fixed name shown.
        // It carries the foreign key set up in CreateForeignKey1, and its sentinel 0 counts as no
        // provider assigned.
        var providerId = runtimeEntityType.AddProperty(
            "ProviderId",
            typeof(long),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AuthenticationProviderProperty).GetProperty("ProviderId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AuthenticationProviderProperty).GetField("<ProviderId>k__BackingField", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
            beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            sentinel: 0L);

        // SyncId and SyncStatus also live on DataEntity. SyncId is nullable and gets its own
        // unique index below.
        var syncId = runtimeEntityType.AddProperty(
            "SyncId",
            typeof(long?),
            propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncId", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            nullable: true,
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
            beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

        // The result is not kept because no key or index uses SyncStatus. Its sentinel is set
        // through the provider value 0, so whichever enum value converts to 0 in the database
        // counts as unset.
        runtimeEntityType.AddProperty(
            "SyncStatus",
            typeof(global::LordaLin.Imms.Data.DataSyncStatus),
            propertyInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetProperty("SyncStatus", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.DataEntity).GetField("syncStatus", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
            beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save).SetSentinelFromProviderValue(0);

        // Value is optional and capped at 2000 characters in the column mapping.
        var value = runtimeEntityType.AddProperty(
            "Value",
            typeof(string),
            propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AuthenticationProviderProperty).GetProperty("Value", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AuthenticationProviderProperty).GetField("value", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            maxLength: 2000,
            nullable: true,
            valueGenerated: global::Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never,
            beforeSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save,
            afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Save);

        var key = runtimeEntityType.AddKey(
            new[] { id });
        // Without SetPrimaryKey, the key on Id would be only an alternate key.
        runtimeEntityType.SetPrimaryKey(key);

        // Unique across the table, so no two properties can hold the same SyncId value.
        var index = runtimeEntityType.AddIndex(
            new[] { syncId },
            unique: true);

        // Unique on the pair: (1, "Url") added twice fails, while (1, "Url") and (2, "Url") are
        // both allowed, so names only need to differ within one provider.
        var index0 = runtimeEntityType.AddIndex(
            new[] { providerId, name },
            unique: true);

        return runtimeEntityType;
    }

    /// <summary>
    /// Links ProviderId to the principal's key on Id, so this type needs its ProviderId property
    /// and the principal needs that key before the call. Cascade together with required means that
    /// deleting a provider also deletes all of its properties, and a property can't be saved
    /// without a provider.
    /// </summary>
    public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
    {
        var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("ProviderId")! }, principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!, principalEntityType,
            deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
            required: true);

        // Provider is the reference from each property to its owning provider and is stored in the
        // provider field.
        declaringEntityType.AddNavigation("Provider", runtimeForeignKey, onDependent: true, typeof(global::LordaLin.Imms.Data.Entities.AuthenticationProvider), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AuthenticationProviderProperty).GetProperty("Provider", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AuthenticationProviderProperty).GetField("provider", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

        // Properties is the inverse collection on the provider side. Because both navigations
        // share one foreign key, EF Core fixes up either end when the other is set.
        principalEntityType.AddNavigation("Properties", runtimeForeignKey, onDependent: false, typeof(global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Data.Entities.AuthenticationProviderProperty>), propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.AuthenticationProvider).GetProperty("Properties", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly), fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.AuthenticationProvider).GetField("properties", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly));

        return runtimeForeignKey;
    }

    /// <summary>
    /// The null values mean the type is not mapped to a function, SQL query or view and uses the
    /// default schema, so only the table name is set.
    /// </summary>
    public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
    {
        runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
        runtimeEntityType.AddAnnotation("Relational:Schema", null);
        runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
        runtimeEntityType.AddAnnotation("Relational:TableName", @"AuthenticationProviderProperty");
        runtimeEntityType.AddAnnotation("Relational:ViewName", null);
        runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
    }
}
