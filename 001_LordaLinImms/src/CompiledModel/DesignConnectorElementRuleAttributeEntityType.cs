/*
 * Builds the Entity Framework Core runtime metadata for DesignConnectorElementRuleAttribute as an
 * owned entity that lives in its owner's DesignConnectorElementRule table. Create registers the
 * entity type with its properties and primary key. CreateForeignKey1 then ties it to the owning
 * entity type and adds the owner's navigation. CreateAnnotations sets the relational mapping.
 * CreateForeignKey1 looks up properties and keys by name, so Create must already have run for both
 * entity types.
 */
using System;
using System.Data;
using System.Reflection;
using LordaLin.Imms.Client;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Update;
using LordaLin.Imms.Data.Entities;

#pragma warning disable 219, 612, 618
#nullable enable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternal]
    public class DesignConnectorElementRuleAttributeEntityType
    {
        public static RuntimeEntityType Create(RuntimeModel model, RuntimeEntityType? baseEntityType = null)
        {
            // The property, foreign key and key counts must match what is added below: four
            // properties, one key and one foreign key. The tracking strategy means the entity
            // class is expected to raise property-changing and property-changed notifications.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.DesignConnectorElementRuleAttribute",
                typeof(DesignConnectorElementRuleAttribute),
                baseEntityType,
                changeTrackingStrategy: ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 4,
                foreignKeyCount: 1,
                keyCount: 1);

            // No property or field is given, so this is a shadow property whose value is kept by
            // the change tracker rather than on the class. A sentinel of 0 marks the value as not
            // yet set, and changing it after a save throws.
            var designConnectorElementRuleId = runtimeEntityType.AddProperty(
                "DesignConnectorElementRuleId",
                typeof(long),
                propertyAccessMode: PropertyAccessMode.Field,
                afterSaveBehavior: PropertySaveBehavior.Throw,
                sentinel: 0L);

            var name = runtimeEntityType.AddProperty(
                "Name",
                typeof(string),
                propertyInfo: typeof(DesignConnectorElementRuleAttribute).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorElementRuleAttribute).GetField("_name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The nullable enum is stored as text, because the provider type is string.
            var operand = runtimeEntityType.AddProperty(
                "Operand",
                typeof(ElementRuleOperand?),
                propertyInfo: typeof(DesignConnectorElementRuleAttribute).GetProperty("Operand", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorElementRuleAttribute).GetField("_operand", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                providerPropertyType: typeof(string));

            var value = runtimeEntityType.AddProperty(
                "Value",
                typeof(string),
                propertyInfo: typeof(DesignConnectorElementRuleAttribute).GetProperty("Value", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorElementRuleAttribute).GetField("_value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                nullable: true);

            // The only key is the foreign key column itself, so each owning rule has at most one
            // attribute, and the two rows share one identifier.
            var key = runtimeEntityType.AddKey(
                new[] { designConnectorElementRuleId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        public static RuntimeForeignKey CreateForeignKey1(RuntimeEntityType declaringEntityType, RuntimeEntityType principalEntityType)
        {
            // Both lookups assume the named property and key exist. The null-forgiving operator
            // only silences warnings; it does not check for null. With cascade delete and required
            // ownership, removing the owning rule also removes its attribute.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("DesignConnectorElementRuleId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation is declared only on the owner's side. Because it is eager-loaded, the
            // attribute is loaded with every query for the rule without an explicit Include.
            principalEntityType.AddNavigation("Attribute",
                runtimeForeignKey,
                onDependent: false,
                typeof(DesignConnectorElementRuleAttribute),
                propertyInfo: typeof(DesignConnectorElementRule).GetProperty("Attribute", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                fieldInfo: typeof(DesignConnectorElementRule).GetField("_attribute", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly),
                propertyAccessMode: PropertyAccessMode.Field,
                eagerLoaded: true);

            return runtimeForeignKey;
        }

        public static void CreateAnnotations(RuntimeEntityType runtimeEntityType)
        {
            // Clearing the function, SQL query and view mappings leaves the table as the only
            // database mapping.
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Giving the owner's table name stores the attribute's columns in the same row as its
            // rule.
            runtimeEntityType.AddAnnotation("Relational:TableName", "DesignConnectorElementRule");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
