/*
 * Builds the precompiled Entity Framework metadata for OrganizationStructure as an owned entity.
 * Create registers the type, its five properties and its key. CreateForeignKey1 then ties it to
 * its owner through OrganizationId and adds the owner's navigation. CreateAnnotations maps it to
 * the "Organization" table. Both later methods work on the type Create returned, so Create runs
 * first, and the principal passed to CreateForeignKey1 must already have a key on "Id".
 */
namespace LordaLin.Imms.CompiledModel
{
    using System.Reflection;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Storage;

    [EntityFrameworkInternal]
    public class OrganizationStructureEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType baseEntityType = null)
        {
            // The "#OrganizationStructure" suffix together with sharedClrType means the type is
            // found by this name and not by its CLR type alone. The counts declare up front the
            // five properties, one key and one foreign key added here and in CreateForeignKey1.
            // The change tracking strategy requires the entity to raise property changing and
            // changed notifications, while original values are still kept.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.Organization.OrganizationStructure#OrganizationStructure",
                typeof(LordaLin.Imms.Data.Entities.OrganizationStructure),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 5,
                foreignKeyCount: 1,
                keyCount: 1);

            // OrganizationId has no CLR property or field, so it is a shadow property held only by
            // the change tracker, and it serves as both primary key and foreign key to the owner.
            // Throw rejects any change after the row is saved. The sentinel 0 marks the value as
            // not yet set.
            var organizationId = runtimeEntityType.AddProperty(
                "OrganizationId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var company = runtimeEntityType.AddProperty(
                "Company",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationStructure).GetProperty(
                    "Company",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationStructure).GetField(
                    "company",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // Defined is read and written through the private field hasStructure, not through a
            // field named after the property. Renaming either member makes the reflection lookup
            // return null. The sentinel false counts as unset.
            var defined = runtimeEntityType.AddProperty(
                "Defined",
                typeof(bool),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationStructure).GetProperty(
                    "Defined",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationStructure).GetField(
                    "hasStructure",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                sentinel: false);

            var division = runtimeEntityType.AddProperty(
                "Division",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationStructure).GetProperty(
                    "Division",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationStructure).GetField(
                    "division",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            var number = runtimeEntityType.AddProperty(
                "Number",
                typeof(string),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationStructure).GetProperty(
                    "Number",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.OrganizationStructure).GetField(
                    "number",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The key is OrganizationId alone, so each owner has at most one structure row.
            var key = runtimeEntityType.AddKey(
                new[] { organizationId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Unique, required and ownership together make a one-to-one owned link: each structure
            // belongs to exactly one Organization, and each Organization has at most one
            // structure. Cascade deletes the structure along with its owner.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("OrganizationId") },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id") }),
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on the owner (onDependent is false) and is set through the
            // private field organizationStructure. eagerLoaded makes queries for Organization load
            // the structure without an explicit Include.
            principalEntityType.AddNavigation("OrganizationStructure",
                runtimeForeignKey,
                onDependent: false,
                typeof(LordaLin.Imms.Data.Entities.OrganizationStructure),
                propertyInfo: typeof(LordaLin.Imms.Data.Entities.Organization).GetProperty("OrganizationStructure",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(LordaLin.Imms.Data.Entities.Organization).GetField("organizationStructure",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // The null function, schema, query and view entries map the type to a plain table in
            // the default schema, named "Organization".
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            runtimeEntityType.AddAnnotation("Relational:TableName", "Organization");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
