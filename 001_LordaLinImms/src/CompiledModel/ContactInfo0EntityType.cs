/*
 * Describes to Entity Framework Core the runtime metadata for ContactInfo, an owned entity stored
 * in the same "PersonHistory" table as its owner and keyed by its owner's id. Create registers the
 * entity type with its ten properties and its primary key. CreateForeignKey1 then links that key
 * to the owner's "Id" key and adds the owner-side navigation. CreateAnnotations maps the type to
 * its table. Create must run before CreateForeignKey1, because the foreign key looks up the
 * "PersonHistoryId" property that Create adds.
 */
#pragma warning disable 219, 612, 618
#nullable disable

namespace LordaLin.Imms.CompiledModel
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.EntityFrameworkInternalAttribute]
    public class ContactInfo0EntityType
    {
        /// <summary>
        /// Adds the entity type to the model and returns it, so the caller can pass it on to
        /// CreateForeignKey1 and CreateAnnotations.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType Create(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeModel model, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType? baseEntityType = null)
        {
            // With sharedClrType true, the ContactInfo class may back several entity types, so
            // this one is told apart by its full name, not by its CLR type. The notification
            // strategy expects the class to raise property changing and changed events, and EF
            // keeps original values. The counts let the type size its storage up front:
            // propertyCount 10 matches the ten AddProperty calls below, and there is one key and
            // one foreign key.
            var runtimeEntityType = model.AddEntityType(
                "LordaLin.Imms.Data.Entities.PersonHistory.ContactInfo#ContactInfo",
                typeof(global::LordaLin.Imms.Data.Entities.ContactInfo),
                baseEntityType,
                sharedClrType: true,
                changeTrackingStrategy: global::Microsoft.EntityFrameworkCore.ChangeTrackingStrategy.ChangingAndChangedNotificationsWithOriginalValues,
                propertyCount: 10,
                complexPropertyCount: 0,
                foreignKeyCount: 1,
                keyCount: 1);

            // PersonHistoryId has no propertyInfo or fieldInfo, so it is a shadow property that EF
            // Core tracks itself and the ContactInfo class does not hold. Because it is the key,
            // afterSaveBehavior Throw makes any change to it after the row is saved raise an
            // error. A value of 0 counts as "not set".
            var personHistoryId = runtimeEntityType.AddProperty(
                "PersonHistoryId",
                typeof(long),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                afterSaveBehavior: global::Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Throw,
                sentinel: 0L);

            // With Field access, EF Core reads and writes the private "_defined" field directly
            // and skips the property's accessors. If that field is renamed, GetField returns null
            // and the mapping no longer lines up with the class.
            var Defined = runtimeEntityType.AddProperty(
                "Defined",
                typeof(bool),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetProperty("Defined", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetField("_defined", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                sentinel: false);

            // Each string column here is nullable with a null sentinel, so a missing contact
            // detail is stored as NULL. Each value goes through its private underscore field, the
            // same way Defined does.
            var Email = runtimeEntityType.AddProperty(
                "Email",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetProperty("Email", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetField("_email", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var Email2 = runtimeEntityType.AddProperty(
                "Email2",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetProperty("Email2", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetField("_email2", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var Fax = runtimeEntityType.AddProperty(
                "Fax",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetProperty("Fax", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetField("_fax", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var Mobile = runtimeEntityType.AddProperty(
                "Mobile",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetProperty("Mobile", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetField("_mobile", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var Pager = runtimeEntityType.AddProperty(
                "Pager",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetProperty("Pager", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetField("_pager", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var Phone = runtimeEntityType.AddProperty(
                "Phone",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetProperty("Phone", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetField("_phone", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            var TextMessage = runtimeEntityType.AddProperty(
                "TextMessage",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetProperty("TextMessage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetField("_textMessage", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // WebSite is the last of the ten properties. Adding or removing one means changing
            // propertyCount in the AddEntityType call above.
            var WebSite = runtimeEntityType.AddProperty(
                "WebSite",
                typeof(string),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetProperty("WebSite", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.ContactInfo).GetField("_webSite", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                nullable: true,
                sentinel: null);

            // The only key is the shadow PersonHistoryId, so each ContactInfo row is identified by
            // its owner's id. That gives one contact record per owner.
            var key = runtimeEntityType.AddKey(
                new global::Microsoft.EntityFrameworkCore.Metadata.RuntimeProperty[] { personHistoryId });
            runtimeEntityType.SetPrimaryKey(key);

            return runtimeEntityType;
        }

        /// <summary>
        /// Needs the entity returned by Create as declaringEntityType, and an owner whose "Id"
        /// property already has a key. The owner must be set up before this call.
        /// </summary>
        public static global::Microsoft.EntityFrameworkCore.Metadata.RuntimeForeignKey CreateForeignKey1(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType declaringEntityType, global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType principalEntityType)
        {
            // The `!` operators only silence nullable warnings and check nothing, so a missing
            // "PersonHistoryId" or "Id" only shows up inside AddForeignKey. The relationship is
            // marked as ownership, unique and required, with cascade delete: each owner has at
            // most one ContactInfo, and deleting the owner deletes it.
            var runtimeForeignKey = declaringEntityType.AddForeignKey(new[] { declaringEntityType.FindProperty("PersonHistoryId")! },
                principalEntityType.FindKey(new[] { principalEntityType.FindProperty("Id")! })!,
                principalEntityType,
                deleteBehavior: global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade,
                unique: true,
                required: true,
                ownership: true);

            // The navigation sits on the owner (onDependent false) and is reached through
            // PersonBase's "contactInfo" field. Because DeclaredOnly is used, the property and
            // field must be declared on PersonBase itself and not on a subclass. With eagerLoaded
            // true, queries on the owner load ContactInfo without an explicit Include.
            var ContactInfo = principalEntityType.AddNavigation("ContactInfo",
                runtimeForeignKey,
                onDependent: false,
                typeof(global::LordaLin.Imms.Data.Entities.ContactInfo),
                propertyInfo: typeof(global::LordaLin.Imms.Data.Entities.PersonBase).GetProperty("ContactInfo", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                fieldInfo: typeof(global::LordaLin.Imms.Data.Entities.PersonBase).GetField("contactInfo", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
                propertyAccessMode: global::Microsoft.EntityFrameworkCore.PropertyAccessMode.Field,
                eagerLoaded: true,
                lazyLoadingEnabled: true);

            // Returns the foreign key so the caller can attach it to the model. The navigation is
            // already registered on the owner as a side effect.
            return runtimeForeignKey;
        }

        /// <summary>
        /// Sets the relational mapping. Only TableName has a value, and the null schema, view,
        /// function and SQL query entries leave those mappings unset.
        /// </summary>
        public static void CreateAnnotations(global::Microsoft.EntityFrameworkCore.Metadata.RuntimeEntityType runtimeEntityType)
        {
            runtimeEntityType.AddAnnotation("Relational:FunctionName", null);
            runtimeEntityType.AddAnnotation("Relational:Schema", null);
            runtimeEntityType.AddAnnotation("Relational:SqlQuery", null);
            // Uses the owner's table name, so ContactInfo's columns are stored in the
            // "PersonHistory" rows rather than in a table of their own. Renaming the owner's table
            // means changing this value as well.
            runtimeEntityType.AddAnnotation("Relational:TableName", "PersonHistory");
            runtimeEntityType.AddAnnotation("Relational:ViewName", null);
            runtimeEntityType.AddAnnotation("Relational:ViewSchema", null);
        }
    }
}
