/*
 * Writes imported history records into the single PersonHistory table, which holds both
 * PersonHistory_DTO and UserHistory_DTO entries, told apart by the DTYPE column. Both commands
 * come from the caller's factory. They use the SQLite conflict clauses INSERT OR REPLACE and
 * UPDATE OR REPLACE and share 42 positional parameters built by CreateCommandParameters.
 * BindParameters fills those slots by index. It flattens the nested Address, AddressGeolocation
 * and ContactInfo objects into prefixed columns and passes default values for the user-only
 * columns of a person record. For a UserHistory_DTO it then overwrites the discriminator and those
 * user columns with the user's data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Registers PersonHistory as the table and accepts two model types, so one handler and one table
/// serve both kinds of history record.
/// </summary>
internal sealed class PersonHistoryImportHandler()
	: SyncIdImportHandler(nameof(PersonHistory), [typeof(PersonHistory_DTO), typeof(UserHistory_DTO)])
{
	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		DbCommand cmd = dbCommandFactory();

		cmd.CommandText =
			"INSERT OR REPLACE INTO PersonHistory (\"Id\", \"SyncId\", \"SyncStatus\", \"Address_Address1\", \"Address_Address2\", \"Address_City\", \"Address_Country\", \"Address_Region\", \"Address_Region2\", \"Address_Validated\", \"Address_ZipCode\", \"AddressGeolocation_Latitude\", \"AddressGeolocation_Longitude\", \"ContactInfo_Email\", \"ContactInfo_Email2\", \"ContactInfo_Fax\", \"ContactInfo_Mobile\", \"ContactInfo_Pager\", \"ContactInfo_Phone\", \"ContactInfo_TextMessage\", \"ContactInfo_WebSite\", \"Description\", \"FirstName\", \"FullName\", \"FullNameOnly\", \"LastName\", \"MiddleName\", \"PersonType\", \"Salutation\", \"Suffix\", \"TimeZone\", \"UseEntityTimeZone\", \"DTYPE\", \"AuthenticationProviderId\", \"Created\", \"CreatedById\", \"Name\", \"RulesAccepted\", \"Status\", \"UserId\", \"Address_Defined\", \"ContactInfo_Defined\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41)";

		CreateCommandParameters(cmd);

		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		DbCommand cmd = dbCommandFactory();

		cmd.CommandText =
			"UPDATE OR REPLACE PersonHistory SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Address_Address1\" = @3, \"Address_Address2\" = @4, \"Address_City\" = @5, \"Address_Country\" = @6, \"Address_Region\" = @7, \"Address_Region2\" = @8, \"Address_Validated\" = @9, \"Address_ZipCode\" = @10, \"AddressGeolocation_Latitude\" = @11, \"AddressGeolocation_Longitude\" = @12, \"ContactInfo_Email\" = @13, \"ContactInfo_Email2\" = @14, \"ContactInfo_Fax\" = @15, \"ContactInfo_Mobile\" = @16, \"ContactInfo_Pager\" = @17, \"ContactInfo_Phone\" = @18, \"ContactInfo_TextMessage\" = @19, \"ContactInfo_WebSite\" = @20, \"Description\" = @21, \"FirstName\" = @22, \"FullName\" = @23, \"FullNameOnly\" = @24, \"LastName\" = @25, \"MiddleName\" = @26, \"PersonType\" = @27, \"Salutation\" = @28, \"Suffix\" = @29, \"TimeZone\" = @30, \"UseEntityTimeZone\" = @31, \"DTYPE\" = @32, \"AuthenticationProviderId\" = @33, \"Created\" = @34, \"CreatedById\" = @35, \"Name\" = @36, \"RulesAccepted\" = @37, \"Status\" = @38, \"UserId\" = @39, \"Address_Defined\" = @40, \"ContactInfo_Defined\" = @41 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Address_Address1\", \"Address_Address2\", \"Address_City\", \"Address_Country\", \"Address_Region\", \"Address_Region2\", \"Address_Validated\", \"Address_ZipCode\", \"AddressGeolocation_Latitude\", \"AddressGeolocation_Longitude\", \"ContactInfo_Email\", \"ContactInfo_Email2\", \"ContactInfo_Fax\", \"ContactInfo_Mobile\", \"ContactInfo_Pager\", \"ContactInfo_Phone\", \"ContactInfo_TextMessage\", \"ContactInfo_WebSite\", \"Description\", \"FirstName\", \"FullName\", \"FullNameOnly\", \"LastName\", \"MiddleName\", \"PersonType\", \"Salutation\", \"Suffix\", \"TimeZone\", \"UseEntityTimeZone\", \"DTYPE\", \"AuthenticationProviderId\", \"Created\", \"CreatedById\", \"Name\", \"RulesAccepted\", \"Status\", \"UserId\", \"Address_Defined\", \"ContactInfo_Defined\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41)";

		CreateCommandParameters(cmd);

		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		DbParameter paramId = cmd.CreateParameter();

		paramId.ParameterName = "@0";
		paramId.Direction = ParameterDirection.Input;
		paramId.DbType = DbType.Int64;
		paramId.IsNullable = false;
		cmd.Parameters.Add(paramId);

		// Id at @0 is marked non-nullable, while SyncId is nullable; both are Int64.
		DbParameter paramSyncId = cmd.CreateParameter();

		paramSyncId.ParameterName = "@1";
		paramSyncId.Direction = ParameterDirection.Input;
		paramSyncId.DbType = DbType.Int64;
		paramSyncId.IsNullable = true;
		cmd.Parameters.Add(paramSyncId);

		DbParameter paramSyncStatus = cmd.CreateParameter();

		paramSyncStatus.ParameterName = "@2";
		paramSyncStatus.Direction = ParameterDirection.Input;
		paramSyncStatus.DbType = DbType.Int32;
		paramSyncStatus.IsNullable = false;
		cmd.Parameters.Add(paramSyncStatus);

		// String columns get no DbType; only the numeric, boolean and date slots are typed.
		DbParameter paramAddress_Address1 = cmd.CreateParameter();

		paramAddress_Address1.ParameterName = "@3";
		paramAddress_Address1.Direction = ParameterDirection.Input;
		paramAddress_Address1.IsNullable = true;
		cmd.Parameters.Add(paramAddress_Address1);

		DbParameter paramAddress_Address2 = cmd.CreateParameter();

		paramAddress_Address2.ParameterName = "@4";
		paramAddress_Address2.Direction = ParameterDirection.Input;
		paramAddress_Address2.IsNullable = true;
		cmd.Parameters.Add(paramAddress_Address2);

		DbParameter paramAddress_City = cmd.CreateParameter();

		paramAddress_City.ParameterName = "@5";
		paramAddress_City.Direction = ParameterDirection.Input;
		paramAddress_City.IsNullable = true;
		cmd.Parameters.Add(paramAddress_City);

		DbParameter paramAddress_Country = cmd.CreateParameter();

		paramAddress_Country.ParameterName = "@6";
		paramAddress_Country.Direction = ParameterDirection.Input;
		paramAddress_Country.IsNullable = true;
		cmd.Parameters.Add(paramAddress_Country);

		DbParameter paramAddress_Region = cmd.CreateParameter();

		paramAddress_Region.ParameterName = "@7";
		paramAddress_Region.Direction = ParameterDirection.Input;
		paramAddress_Region.IsNullable = true;
		cmd.Parameters.Add(paramAddress_Region);

		DbParameter paramAddress_Region2 = cmd.CreateParameter();

		paramAddress_Region2.ParameterName = "@8";
		paramAddress_Region2.Direction = ParameterDirection.Input;
		paramAddress_Region2.IsNullable = true;
		cmd.Parameters.Add(paramAddress_Region2);

		DbParameter paramAddress_Validated = cmd.CreateParameter();

		paramAddress_Validated.ParameterName = "@9";
		paramAddress_Validated.Direction = ParameterDirection.Input;
		paramAddress_Validated.DbType = DbType.Boolean;
		paramAddress_Validated.IsNullable = true;
		cmd.Parameters.Add(paramAddress_Validated);

		DbParameter paramAddress_ZipCode = cmd.CreateParameter();

		paramAddress_ZipCode.ParameterName = "@10";
		paramAddress_ZipCode.Direction = ParameterDirection.Input;
		paramAddress_ZipCode.IsNullable = true;
		cmd.Parameters.Add(paramAddress_ZipCode);

		// Latitude and longitude are typed as single-precision floats, which matches the Single?
		// type used when they are bound.
		DbParameter paramAddressGeolocation_Latitude = cmd.CreateParameter();

		paramAddressGeolocation_Latitude.ParameterName = "@11";
		paramAddressGeolocation_Latitude.Direction = ParameterDirection.Input;
		paramAddressGeolocation_Latitude.DbType = DbType.Single;
		paramAddressGeolocation_Latitude.IsNullable = true;
		cmd.Parameters.Add(paramAddressGeolocation_Latitude);

		DbParameter paramAddressGeolocation_Longitude = cmd.CreateParameter();

		paramAddressGeolocation_Longitude.ParameterName = "@12";
		paramAddressGeolocation_Longitude.Direction = ParameterDirection.Input;
		paramAddressGeolocation_Longitude.DbType = DbType.Single;
		paramAddressGeolocation_Longitude.IsNullable = true;
		cmd.Parameters.Add(paramAddressGeolocation_Longitude);

		DbParameter paramContactInfo_Email = cmd.CreateParameter();

		paramContactInfo_Email.ParameterName = "@13";
		paramContactInfo_Email.Direction = ParameterDirection.Input;
		paramContactInfo_Email.IsNullable = true;
		cmd.Parameters.Add(paramContactInfo_Email);

		DbParameter paramContactInfo_Email2 = cmd.CreateParameter();

		paramContactInfo_Email2.ParameterName = "@14";
		paramContactInfo_Email2.Direction = ParameterDirection.Input;
		paramContactInfo_Email2.IsNullable = true;
		cmd.Parameters.Add(paramContactInfo_Email2);

		DbParameter paramContactInfo_Fax = cmd.CreateParameter();

		paramContactInfo_Fax.ParameterName = "@15";
		paramContactInfo_Fax.Direction = ParameterDirection.Input;
		paramContactInfo_Fax.IsNullable = true;
		cmd.Parameters.Add(paramContactInfo_Fax);

		DbParameter paramContactInfo_Mobile = cmd.CreateParameter();

		paramContactInfo_Mobile.ParameterName = "@16";
		paramContactInfo_Mobile.Direction = ParameterDirection.Input;
		paramContactInfo_Mobile.IsNullable = true;
		cmd.Parameters.Add(paramContactInfo_Mobile);

		DbParameter paramContactInfo_Pager = cmd.CreateParameter();

		paramContactInfo_Pager.ParameterName = "@17";
		paramContactInfo_Pager.Direction = ParameterDirection.Input;
		paramContactInfo_Pager.IsNullable = true;
		cmd.Parameters.Add(paramContactInfo_Pager);

		DbParameter paramContactInfo_Phone = cmd.CreateParameter();

		paramContactInfo_Phone.ParameterName = "@18";
		paramContactInfo_Phone.Direction = ParameterDirection.Input;
		paramContactInfo_Phone.IsNullable = true;
		cmd.Parameters.Add(paramContactInfo_Phone);

		DbParameter paramContactInfo_TextMessage = cmd.CreateParameter();

		paramContactInfo_TextMessage.ParameterName = "@19";
		paramContactInfo_TextMessage.Direction = ParameterDirection.Input;
		paramContactInfo_TextMessage.IsNullable = true;
		cmd.Parameters.Add(paramContactInfo_TextMessage);

		DbParameter paramContactInfo_WebSite = cmd.CreateParameter();

		paramContactInfo_WebSite.ParameterName = "@20";
		paramContactInfo_WebSite.Direction = ParameterDirection.Input;
		paramContactInfo_WebSite.IsNullable = true;
		cmd.Parameters.Add(paramContactInfo_WebSite);

		DbParameter paramDescription = cmd.CreateParameter();

		paramDescription.ParameterName = "@21";
		paramDescription.Direction = ParameterDirection.Input;
		paramDescription.IsNullable = true;
		cmd.Parameters.Add(paramDescription);

		DbParameter paramFirstName = cmd.CreateParameter();

		paramFirstName.ParameterName = "@22";
		paramFirstName.Direction = ParameterDirection.Input;
		paramFirstName.IsNullable = true;
		cmd.Parameters.Add(paramFirstName);

		DbParameter paramFullName = cmd.CreateParameter();

		paramFullName.ParameterName = "@23";
		paramFullName.Direction = ParameterDirection.Input;
		paramFullName.IsNullable = true;
		cmd.Parameters.Add(paramFullName);

		DbParameter paramFullNameOnly = cmd.CreateParameter();

		paramFullNameOnly.ParameterName = "@24";
		paramFullNameOnly.Direction = ParameterDirection.Input;
		paramFullNameOnly.IsNullable = true;
		cmd.Parameters.Add(paramFullNameOnly);

		DbParameter paramLastName = cmd.CreateParameter();

		paramLastName.ParameterName = "@25";
		paramLastName.Direction = ParameterDirection.Input;
		paramLastName.IsNullable = true;
		cmd.Parameters.Add(paramLastName);

		DbParameter paramMiddleName = cmd.CreateParameter();

		paramMiddleName.ParameterName = "@26";
		paramMiddleName.Direction = ParameterDirection.Input;
		paramMiddleName.IsNullable = true;
		cmd.Parameters.Add(paramMiddleName);

		DbParameter paramPersonType = cmd.CreateParameter();

		paramPersonType.ParameterName = "@27";
		paramPersonType.Direction = ParameterDirection.Input;
		paramPersonType.IsNullable = true;
		cmd.Parameters.Add(paramPersonType);

		DbParameter paramSalutation = cmd.CreateParameter();

		paramSalutation.ParameterName = "@28";
		paramSalutation.Direction = ParameterDirection.Input;
		paramSalutation.IsNullable = true;
		cmd.Parameters.Add(paramSalutation);

		DbParameter paramSuffix = cmd.CreateParameter();

		paramSuffix.ParameterName = "@29";
		paramSuffix.Direction = ParameterDirection.Input;
		paramSuffix.IsNullable = true;
		cmd.Parameters.Add(paramSuffix);

		DbParameter paramTimeZone = cmd.CreateParameter();

		paramTimeZone.ParameterName = "@30";
		paramTimeZone.Direction = ParameterDirection.Input;
		paramTimeZone.IsNullable = true;
		cmd.Parameters.Add(paramTimeZone);

		// UseEntityTimeZone is the only non-nullable boolean slot; it is bound from a plain
		// Boolean rather than a Boolean?.
		DbParameter paramUseEntityTimeZone = cmd.CreateParameter();

		paramUseEntityTimeZone.ParameterName = "@31";
		paramUseEntityTimeZone.Direction = ParameterDirection.Input;
		paramUseEntityTimeZone.DbType = DbType.Boolean;
		paramUseEntityTimeZone.IsNullable = false;
		cmd.Parameters.Add(paramUseEntityTimeZone);

		// The DTYPE slot is non-nullable and has no DbType. BindParameters writes a discriminator
		// string into it for both accepted model types.
		DbParameter paramDTYPE = cmd.CreateParameter();

		paramDTYPE.ParameterName = "@32";
		paramDTYPE.Direction = ParameterDirection.Input;
		paramDTYPE.IsNullable = false;
		cmd.Parameters.Add(paramDTYPE);

		// Slots @33 to @39 are the user-only columns. A PersonHistory_DTO binding passes default
		// values into them, and only the UserHistory_DTO block supplies real values.
		DbParameter paramAuthenticationProviderId = cmd.CreateParameter();

		paramAuthenticationProviderId.ParameterName = "@33";
		paramAuthenticationProviderId.Direction = ParameterDirection.Input;
		paramAuthenticationProviderId.DbType = DbType.Int64;
		paramAuthenticationProviderId.IsNullable = true;
		cmd.Parameters.Add(paramAuthenticationProviderId);

		DbParameter paramCreated = cmd.CreateParameter();

		paramCreated.ParameterName = "@34";
		paramCreated.Direction = ParameterDirection.Input;
		paramCreated.DbType = DbType.DateTime;
		paramCreated.IsNullable = true;
		cmd.Parameters.Add(paramCreated);

		// CreatedById, like AuthenticationProviderId and UserId, is an Int64 slot that receives
		// the value BindForeignKey produces for a UserHistory_DTO.
		DbParameter paramCreatedById = cmd.CreateParameter();

		paramCreatedById.ParameterName = "@35";
		paramCreatedById.Direction = ParameterDirection.Input;
		paramCreatedById.DbType = DbType.Int64;
		paramCreatedById.IsNullable = true;
		cmd.Parameters.Add(paramCreatedById);

		DbParameter paramName = cmd.CreateParameter();

		paramName.ParameterName = "@36";
		paramName.Direction = ParameterDirection.Input;
		paramName.IsNullable = true;
		cmd.Parameters.Add(paramName);

		DbParameter paramRulesAccepted = cmd.CreateParameter();

		paramRulesAccepted.ParameterName = "@37";
		paramRulesAccepted.Direction = ParameterDirection.Input;
		paramRulesAccepted.DbType = DbType.DateTime;
		paramRulesAccepted.IsNullable = true;
		cmd.Parameters.Add(paramRulesAccepted);

		DbParameter paramStatus = cmd.CreateParameter();

		paramStatus.ParameterName = "@38";
		paramStatus.Direction = ParameterDirection.Input;
		paramStatus.IsNullable = true;
		cmd.Parameters.Add(paramStatus);

		DbParameter paramUserId = cmd.CreateParameter();

		paramUserId.ParameterName = "@39";
		paramUserId.Direction = ParameterDirection.Input;
		paramUserId.DbType = DbType.Int64;
		paramUserId.IsNullable = true;
		cmd.Parameters.Add(paramUserId);

		// The two _Defined flags record whether the nested Address or ContactInfo object was
		// present at all, independently of the values of its fields.
		DbParameter paramAddress_Defined = cmd.CreateParameter();

		paramAddress_Defined.ParameterName = "@40";
		paramAddress_Defined.Direction = ParameterDirection.Input;
		paramAddress_Defined.DbType = DbType.Boolean;
		paramAddress_Defined.IsNullable = true;
		cmd.Parameters.Add(paramAddress_Defined);

		DbParameter paramContactInfo_Defined = cmd.CreateParameter();

		paramContactInfo_Defined.ParameterName = "@41";
		paramContactInfo_Defined.Direction = ParameterDirection.Input;
		paramContactInfo_Defined.DbType = DbType.Boolean;
		paramContactInfo_Defined.IsNullable = true;
		cmd.Parameters.Add(paramContactInfo_Defined);
	}

	/// <summary>
	/// The first block binds every slot for a PersonHistory_DTO. The second is a separate check,
	/// not an else, and rewrites only slots 32 to 39 for a UserHistory_DTO. A model of neither type
	/// leaves the parameters as they were.
	/// </summary>
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is PersonHistory_DTO typedModel)
		{
			BindId(cmd.Parameters[0], id);
			// The caller's local key goes to Id and the DTO's own Id to SyncId. BindSyncStatus
			// receives the whole model rather than a single field.
			BindSyncId(cmd.Parameters[1], typedModel.Id);
			BindSyncStatus(cmd.Parameters[2], typedModel);
			// Because of ?., a missing Address gives null for each of the eight Address_ slots
			// instead of throwing. AddressGeolocation and ContactInfo below are handled the same
			// way.
			BindValue(cmd.Parameters[3], "Address_Address1", typeof(String), typedModel.Address?.Address1);
			BindValue(cmd.Parameters[4], "Address_Address2", typeof(String), typedModel.Address?.Address2);
			BindValue(cmd.Parameters[5], "Address_City", typeof(String), typedModel.Address?.City);
			BindValue(cmd.Parameters[6], "Address_Country", typeof(InternationalCountry?), typedModel.Address?.Country);
			BindValue(cmd.Parameters[7], "Address_Region", typeof(InternationalRegion?), typedModel.Address?.Region);
			BindValue(cmd.Parameters[8], "Address_Region2", typeof(String), typedModel.Address?.Region2);
			BindValue(cmd.Parameters[9], "Address_Validated", typeof(Boolean?), typedModel.Address?.Validated);
			BindValue(cmd.Parameters[10], "Address_ZipCode", typeof(String), typedModel.Address?.ZipCode);
			// AddressGeolocation has no _Defined column, so a missing geolocation object is
			// recorded only as null latitude and longitude.
			BindValue(cmd.Parameters[11], "AddressGeolocation_Latitude", typeof(Single?), typedModel.AddressGeolocation?.Latitude);
			BindValue(cmd.Parameters[12], "AddressGeolocation_Longitude", typeof(Single?), typedModel.AddressGeolocation?.Longitude);
			BindValue(cmd.Parameters[13], "ContactInfo_Email", typeof(String), typedModel.ContactInfo?.Email);
			BindValue(cmd.Parameters[14], "ContactInfo_Email2", typeof(String), typedModel.ContactInfo?.Email2);
			BindValue(cmd.Parameters[15], "ContactInfo_Fax", typeof(String), typedModel.ContactInfo?.Fax);
			BindValue(cmd.Parameters[16], "ContactInfo_Mobile", typeof(String), typedModel.ContactInfo?.Mobile);
			BindValue(cmd.Parameters[17], "ContactInfo_Pager", typeof(String), typedModel.ContactInfo?.Pager);
			BindValue(cmd.Parameters[18], "ContactInfo_Phone", typeof(String), typedModel.ContactInfo?.Phone);
			BindValue(cmd.Parameters[19], "ContactInfo_TextMessage", typeof(String), typedModel.ContactInfo?.TextMessage);
			BindValue(cmd.Parameters[20], "ContactInfo_WebSite", typeof(String), typedModel.ContactInfo?.WebSite);
			BindValue(cmd.Parameters[21], nameof(typedModel.Description), typeof(String), typedModel.Description);
			BindValue(cmd.Parameters[22], nameof(typedModel.FirstName), typeof(String), typedModel.FirstName);
			BindValue(cmd.Parameters[23], nameof(typedModel.FullName), typeof(String), typedModel.FullName);
			BindValue(cmd.Parameters[24], nameof(typedModel.FullNameOnly), typeof(String), typedModel.FullNameOnly);
			BindValue(cmd.Parameters[25], nameof(typedModel.LastName), typeof(String), typedModel.LastName);
			BindValue(cmd.Parameters[26], nameof(typedModel.MiddleName), typeof(String), typedModel.MiddleName);
			BindValue(cmd.Parameters[27], nameof(typedModel.PersonType), typeof(String), typedModel.PersonType);
			BindValue(cmd.Parameters[28], nameof(typedModel.Salutation), typeof(String), typedModel.Salutation);
			BindValue(cmd.Parameters[29], nameof(typedModel.Suffix), typeof(String), typedModel.Suffix);
			BindValue(cmd.Parameters[30], nameof(typedModel.TimeZone), typeof(String), typedModel.TimeZone);
			BindValue(cmd.Parameters[31], nameof(typedModel.UseEntityTimeZone), typeof(Boolean), typedModel.UseEntityTimeZone);
			// nameof(PersonHistory) gives the string "PersonHistory", which becomes the DTYPE
			// value for plain person history rows.
			BindDiscriminator(cmd.Parameters[32], nameof(PersonHistory));
			// The seven user-only slots are passed default, which is null for each of these
			// nullable types and for String, because a plain person history record carries no user
			// data.
			BindValue(cmd.Parameters[33], "AuthenticationProviderId", typeof(Int64?), default);
			BindValue(cmd.Parameters[34], "Created", typeof(DateTime?), default);
			BindValue(cmd.Parameters[35], "CreatedById", typeof(Int64?), default);
			BindValue(cmd.Parameters[36], "Name", typeof(String), default);
			BindValue(cmd.Parameters[37], "RulesAccepted", typeof(DateTime?), default);
			BindValue(cmd.Parameters[38], "Status", typeof(UserStatus?), default);
			BindValue(cmd.Parameters[39], "UserId", typeof(Int64?), default);
			// Address_Defined is true when Address is present and null, not false, when it is
			// missing. For example, an Address whose fields are all null still binds
			// Address_Defined = true, while Address == null binds null, so the row keeps the two
			// cases apart. ContactInfo_Defined on the next line follows the same rule.
			BindValue(cmd.Parameters[40], "Address_Defined", typeof(Boolean?), typedModel.Address != null ? true : default(bool?));
			BindValue(cmd.Parameters[41], "ContactInfo_Defined", typeof(Boolean?), typedModel.ContactInfo != null ? true : default(bool?));
		}

		// If a model matches both type checks, this block has to run after the first. The first
		// block writes "PersonHistory" and default values into slots 32 to 39, and this one
		// replaces them with "UserHistory" and the user's values. It touches no other slot, so Id,
		// SyncId, SyncStatus and the person columns are set only by the first block.
		if (model is UserHistory_DTO typedModel2)
		{
			BindDiscriminator(cmd.Parameters[32], "UserHistory");
			// AuthenticationProvider goes through BindForeignKey with the target table name
			// AuthenticationProvider plus modelSet and idSet, in the same way that CreatedBy is
			// bound against Person.
			BindForeignKey(cmd.Parameters[33], "AuthenticationProviderId", "AuthenticationProvider", typedModel2.AuthenticationProvider, modelSet, idSet);
			BindValue(cmd.Parameters[34], nameof(typedModel2.Created), typeof(DateTime?), typedModel2.Created);
			BindForeignKey(cmd.Parameters[35], "CreatedById", nameof(Person), typedModel2.CreatedBy, modelSet, idSet);
			BindValue(cmd.Parameters[36], nameof(typedModel2.Name), typeof(String), typedModel2.Name);
			BindValue(cmd.Parameters[37], nameof(typedModel2.RulesAccepted), typeof(DateTime?), typedModel2.RulesAccepted);
			BindValue(cmd.Parameters[38], nameof(typedModel2.Status), typeof(UserStatus?), typedModel2.Status);
			// User refers to a Person row and is bound into UserId the same way.
			BindForeignKey(cmd.Parameters[39], "UserId", nameof(Person), typedModel2.User, modelSet, idSet);
		}
	}
}
