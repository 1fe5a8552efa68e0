/*
 * Builds the runtime Entity Framework Core metadata for an Address entity that is owned by
 * Organization. Create registers the entity type, its ten properties and a primary key on the
 * shadow OrganizationId. CreateForeignKey1 ties that key to the principal's Id as a one-to-one
 * ownership and adds the Address navigation to the principal. CreateAnnotations maps the entity to
 * the Organization table. Create must run before CreateForeignKey1, because the foreign key looks
 * up the OrganizationId property that Create adds, and the principal must already have a key on
 * Id.
 */
using System.Drawing;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.ValueGeneration;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternalAttribute]
    public class Address1EntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name carries a suffix and sharedClrType is true, so the same Address CLR type
            // can back other entity types under different names. The counts must match what is
            // added below: ten properties (OrganizationId plus nine mapped members), one key and
            // one foreign key. The change tracking strategy expects the entity to raise changing
            // and changed notifications, while original values are still kept.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Organization.Address#Address",
                typeof(LordaLin.Imms.Data.Entities.Address),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                indexerPropertyInfo: null,
                propertyCount: 10,
                navigationCount: 0,
                complexPropertyCount: 0,
                foreignKeyCount: 1,
                unnamedIndexCount: 0,
                keyCount: 1);

            // There is no property or field info, so OrganizationId is a shadow property held only
            // by the change tracker. Throw makes any change to it after the row is saved raise an
            // error. The sentinel 0L is the value treated as unset.
            var organizationId = runtimeEntityType.AddProperty("OrganizationId", typeof(long),
                afterSaveBehavior: PropertySaveBehavior.Throw, propertyAccessMode: PropertyAccessMode.Field,
                sentinel: 0L);

            // Field access mode makes EF read and write the private address1 field directly and
            // bypass the public property's accessors. The other string members below follow the
            // same pattern.
            var address1 = runtimeEntityType.AddProperty("Address1", typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetProperty("Address1", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetField("address1", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var address2 = runtimeEntityType.AddProperty("Address2", typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetProperty("Address2", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetField("address2", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var city = runtimeEntityType.AddProperty("City", typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetProperty("City", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetField("city", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The CLR type is a nullable enum, but the provider type is string, so the country is
            // stored as text. A null country stays null.
            var country = runtimeEntityType.AddProperty("Country", typeof(LordaLin.Imms.Client.InternationalCountry?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetProperty("Country", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetField("country", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            // Defined is a non-nullable bool, so its sentinel is false rather than null.
            var defined = runtimeEntityType.AddProperty("Defined", typeof(bool),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetProperty("Defined", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetField("defined", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            // Region is stored like Country: a nullable enum kept as a string column.
            var region = runtimeEntityType.AddProperty("Region", typeof(LordaLin.Imms.Client.InternationalRegion?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetProperty("Region", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetField("region", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true,
                providerPropertyType: typeof(string));

            var region2 = runtimeEntityType.AddProperty("Region2", typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetProperty("Region2", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetField("region2", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Validated is a bool?, so it has three states: true, false and null, meaning not
            // recorded.
            var validated = runtimeEntityType.AddProperty("Validated", typeof(bool?),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetProperty("Validated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetField("validated", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var zipCode = runtimeEntityType.AddProperty("ZipCode", typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetProperty("ZipCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Address).GetField("zipCode", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The key is the owner's id itself, so each organization can have at most one address
            // row.
            var key = runtimeEntityType.AddKey(
                new[] { organizationId });
            runtimeEntityType.SetPrimaryKey(key);

            // The entity type is returned so that the foreign key and annotations can be attached
            // to it afterwards.
            return runtimeEntityType;
        }

        /// <summary>
        /// The dependent's OrganizationId references the principal's key on Id. The null-forgiving
        /// operators assume both properties and the key already exist. With unique, required and
        /// ownership set, every organization owns exactly one address. Cascade delete removes the
        /// address together with its organization.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("OrganizationId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation is declared on the principal, since onDependent is false, and is
            // backed by Organization's private address field. Because eagerLoaded is true, queries
            // for organizations include the address without an explicit Include.
            var address = principalEntityType.AddNavigation("Address",
                runtimeForeignKey,
                onDependent: false,
                typeof(LordaLin.Imms.Data.Entities.Address),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Organization).GetProperty("Address", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Organization).GetField("address", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true,
                lazyLoadingEnabled: true);

            return runtimeForeignKey;
        }

        /// <summary>
        /// The table name is Organization, the owner's table, so the address columns share rows
        /// with the organization data. The null schema, view, function and SQL query annotations
        /// mean none of those mappings is used.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "Organization");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);

        }
    }
}
