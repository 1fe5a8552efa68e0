/*
 * Describes to the Entity Framework Core runtime model an OrganizationStructure owned by a User:
 * company, division, number and a Defined flag, keyed by the owning user's id and stored in the
 * "Person" table. Create adds the properties and a primary key on the shadow UserId.
 * CreateForeignKey1 then finds UserId and the user's Id by name and marks the one-to-one
 * ownership, so it must run after Create for both types. CreateAnnotations sets the table.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [EntityFrameworkInternal]
    public class OrganizationStructure0EntityType
    {
        /// <summary>
        /// Returns the entity type with five properties and one key. No navigation count is given
        /// because the only navigation is added to User.
        /// </summary>
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The name includes the owner and navigation because sharedClrType lets the same
            // OrganizationStructure CLR type back more than one entity type. The name, not the CLR
            // type, identifies this one.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.User.OrganizationStructure#OrganizationStructure",
                typeof(global::LordaLin.Imms.Data.Entities.OrganizationStructure),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                foreignKeyCount: 1,
                keyCount: 1);

            // UserId has no property or field info, so it is a shadow property that exists only in
            // the model and holds the owner's id. It is both key and foreign key: 0 means unset,
            // and changing it after save throws.
            var userId = runtimeEntityType.AddProperty(
                "UserId",
                typeof(long),
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var company = runtimeEntityType.AddProperty(
                "Company",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.OrganizationStructure).GetProperty("Company", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.OrganizationStructure).GetField("company", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                nullable: true,
                sentinel: null);

            // The Defined property is bound to the field hasStructure, which is read and written
            // directly; false is its sentinel.
            var defined = runtimeEntityType.AddProperty(
                "Defined",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.OrganizationStructure).GetProperty("Defined", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.OrganizationStructure).GetField("hasStructure", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                sentinel: false);

            var division = runtimeEntityType.AddProperty(
                "Division",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.OrganizationStructure).GetProperty("Division", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.OrganizationStructure).GetField("division", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                nullable: true,
                sentinel: null);

            var number = runtimeEntityType.AddProperty(
                "Number",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.OrganizationStructure).GetProperty("Number", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.OrganizationStructure).GetField("number", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic),
                nullable: true,
                sentinel: null);

            // Keying on the owner's id allows at most one structure per user.
            var key = runtimeEntityType.AddKey(
                new[] { userId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Ties the owned structure to its User, adds the User.OrganizationStructure navigation and
        /// returns the foreign key.
        /// </summary>
        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // unique together with required makes the relationship one-to-one and mandatory for
            // the dependent. ownership makes User the owner, and deleting a user deletes its
            // structure by cascade.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("UserId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation exists only on the principal side. eagerLoaded makes queries for User
            // load OrganizationStructure without an explicit Include.
            var organizationStructure = principalEntityType.AddNavigation("OrganizationStructure",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.OrganizationStructure),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.User).GetProperty("OrganizationStructure", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.User).GetField("organizationStructure", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public),
                eagerLoaded: true);
            return runtimeForeignKey;
        }

        /// <summary>
        /// Stores the owned entity's columns in table "Person", with no schema, view, function or
        /// SQL query.
        /// </summary>
        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "Person");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
