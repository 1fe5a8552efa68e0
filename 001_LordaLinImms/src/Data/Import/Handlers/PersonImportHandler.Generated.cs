/*
 * Writes person and user records into the one Person table during an import, with the DTYPE column
 * telling the two kinds apart. The class gives the base SyncIdImportHandler an INSERT and an
 * UPDATE command that share one list of 65 positional parameters, @0 to @64, built by
 * CreateCommandParameters. BindParameters then fills those parameters by index from a Person_DTO,
 * User_DTO or User_MDTO model. The Person block writes every slot, and the later User blocks
 * overwrite the discriminator and the user-specific slots. The column order in both SQL strings,
 * the parameter creation order and the indexes used in BindParameters must stay aligned, because
 * binding finds each parameter by its position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Handler for the Person table. It declares no fields, so everything it binds comes from the
/// arguments passed to BindParameters on each call.
/// </summary>
internal sealed class PersonImportHandler : SyncIdImportHandler
{
	/// <summary>
	/// Passes the table name and the three model types this handler accepts to the base class;
	/// BindParameters below has one block for each of these types.
	/// </summary>
	internal PersonImportHandler() : base("Person", new Type[] { typeof(Person_DTO), typeof(User_DTO), typeof(User_MDTO) })
	{
	}

	/// <summary>
	/// Builds the insert command from the factory the caller passes, then attaches the shared
	/// parameter list.
	/// </summary>
	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Lists all 65 columns, Id first, with placeholders @0 to @64 in the same order. Adding a
		// column means adding it here, in the UPDATE text, in CreateCommandParameters and in
		// BindParameters, all at the same position.
		cmd.CommandText = "INSERT INTO Person (\"Id\", \"DTYPE\", \"AuthenticationProviderId\", \"Created\", \"CreatedById\", \"CurrentGeolocation_Geolocation_Latitude\", \"CurrentGeolocation_Geolocation_Longitude\", \"CurrentGeolocation_Reported\", \"IdpUserId\", \"LastLogin\", \"LoginAttempts\", \"MobileSession_MobileApplicationId\", \"MobileSession_MobileDeviceToken\", \"Name\", \"OrganizationStructure_Company\", \"OrganizationStructure_Division\", \"OrganizationStructure_Number\", \"PasswordModified\", \"PasswordResetAttempts\", \"PasswordResetCreated\", \"RegistrationNotes\", \"RequestedById\", \"RulesAccepted\", \"ServiceUser\", \"Status\", \"StatusChanged\", \"Updated\", \"UpdatedById\", \"Uuid\", \"SyncId\", \"SyncStatus\", \"Address_Address1\", \"Address_Address2\", \"Address_City\", \"Address_Country\", \"Address_Region\", \"Address_Region2\", \"Address_Validated\", \"Address_ZipCode\", \"AddressGeolocation_Latitude\", \"AddressGeolocation_Longitude\", \"ContactInfo_Email\", \"ContactInfo_Email2\", \"ContactInfo_Fax\", \"ContactInfo_Mobile\", \"ContactInfo_Pager\", \"ContactInfo_Phone\", \"ContactInfo_TextMessage\", \"ContactInfo_WebSite\", \"Description\", \"FirstName\", \"FullName\", \"FullNameOnly\", \"LastName\", \"MiddleName\", \"PersonType\", \"Salutation\", \"Suffix\", \"TimeZone\", \"UseEntityTimeZone\", \"ReleaseNotesAcknowledged\", \"Address_Defined\", \"ContactInfo_Defined\", \"OrganizationStructure_Defined\", \"DefaultViewId\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, @49, @50, @51, @52, @53, @54, @55, @56, @57, @58, @59, @60, @61, @62, @63, @64)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	/// <summary>
	/// Builds the update command with the same parameter list as the insert, so one binding pass
	/// serves either command.
	/// </summary>
	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Id is matched by @0, and the other 64 columns are assigned from @1 to @64. The EXISTS
		// clause makes the write conditional: the stored row's values EXCEPT the new values leaves
		// a row only if at least one column differs, and SQL set operations treat two NULLs as
		// equal. For example, if only LastLogin (@9) changed, one row survives the EXCEPT and the
		// update runs. If nothing changed, EXCEPT is empty, EXISTS is false and no row is written,
		// so the affected-row count is zero.
		cmd.CommandText = "UPDATE Person SET \"DTYPE\" = @1, \"AuthenticationProviderId\" = @2, \"Created\" = @3, \"CreatedById\" = @4, \"CurrentGeolocation_Geolocation_Latitude\" = @5, \"CurrentGeolocation_Geolocation_Longitude\" = @6, \"CurrentGeolocation_Reported\" = @7, \"IdpUserId\" = @8, \"LastLogin\" = @9, \"LoginAttempts\" = @10, \"MobileSession_MobileApplicationId\" = @11, \"MobileSession_MobileDeviceToken\" = @12, \"Name\" = @13, \"OrganizationStructure_Company\" = @14, \"OrganizationStructure_Division\" = @15, \"OrganizationStructure_Number\" = @16, \"PasswordModified\" = @17, \"PasswordResetAttempts\" = @18, \"PasswordResetCreated\" = @19, \"RegistrationNotes\" = @20, \"RequestedById\" = @21, \"RulesAccepted\" = @22, \"ServiceUser\" = @23, \"Status\" = @24, \"StatusChanged\" = @25, \"Updated\" = @26, \"UpdatedById\" = @27, \"Uuid\" = @28, \"SyncId\" = @29, \"SyncStatus\" = @30, \"Address_Address1\" = @31, \"Address_Address2\" = @32, \"Address_City\" = @33, \"Address_Country\" = @34, \"Address_Region\" = @35, \"Address_Region2\" = @36, \"Address_Validated\" = @37, \"Address_ZipCode\" = @38, \"AddressGeolocation_Latitude\" = @39, \"AddressGeolocation_Longitude\" = @40, \"ContactInfo_Email\" = @41, \"ContactInfo_Email2\" = @42, \"ContactInfo_Fax\" = @43, \"ContactInfo_Mobile\" = @44, \"ContactInfo_Pager\" = @45, \"ContactInfo_Phone\" = @46, \"ContactInfo_TextMessage\" = @47, \"ContactInfo_WebSite\" = @48, \"Description\" = @49, \"FirstName\" = @50, \"FullName\" = @51, \"FullNameOnly\" = @52, \"LastName\" = @53, \"MiddleName\" = @54, \"PersonType\" = @55, \"Salutation\" = @56, \"Suffix\" = @57, \"TimeZone\" = @58, \"UseEntityTimeZone\" = @59, \"ReleaseNotesAcknowledged\" = @60, \"Address_Defined\" = @61, \"ContactInfo_Defined\" = @62, \"OrganizationStructure_Defined\" = @63, \"DefaultViewId\" = @64 WHERE Id = @0 AND EXISTS (SELECT \"DTYPE\", \"AuthenticationProviderId\", \"Created\", \"CreatedById\", \"CurrentGeolocation_Geolocation_Latitude\", \"CurrentGeolocation_Geolocation_Longitude\", \"CurrentGeolocation_Reported\", \"IdpUserId\", \"LastLogin\", \"LoginAttempts\", \"MobileSession_MobileApplicationId\", \"MobileSession_MobileDeviceToken\", \"Name\", \"OrganizationStructure_Company\", \"OrganizationStructure_Division\", \"OrganizationStructure_Number\", \"PasswordModified\", \"PasswordResetAttempts\", \"PasswordResetCreated\", \"RegistrationNotes\", \"RequestedById\", \"RulesAccepted\", \"ServiceUser\", \"Status\", \"StatusChanged\", \"Updated\", \"UpdatedById\", \"Uuid\", \"SyncId\", \"SyncStatus\", \"Address_Address1\", \"Address_Address2\", \"Address_City\", \"Address_Country\", \"Address_Region\", \"Address_Region2\", \"Address_Validated\", \"Address_ZipCode\", \"AddressGeolocation_Latitude\", \"AddressGeolocation_Longitude\", \"ContactInfo_Email\", \"ContactInfo_Email2\", \"ContactInfo_Fax\", \"ContactInfo_Mobile\", \"ContactInfo_Pager\", \"ContactInfo_Phone\", \"ContactInfo_TextMessage\", \"ContactInfo_WebSite\", \"Description\", \"FirstName\", \"FullName\", \"FullNameOnly\", \"LastName\", \"MiddleName\", \"PersonType\", \"Salutation\", \"Suffix\", \"TimeZone\", \"UseEntityTimeZone\", \"ReleaseNotesAcknowledged\", \"Address_Defined\", \"ContactInfo_Defined\", \"OrganizationStructure_Defined\", \"DefaultViewId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, @49, @50, @51, @52, @53, @54, @55, @56, @57, @58, @59, @60, @61, @62, @63, @64)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		// @0 is the Id row key: Int64 and not nullable. It is the INSERT's first value and the
		// UPDATE's WHERE match, and BindId fills it.
		var p0 = cmd.CreateParameter();
		p0.ParameterName = "@0";
		p0.Direction = ParameterDirection.Input;
		p0.DbType = DbType.Int64;
		p0.IsNullable = false;
		cmd.Parameters.Add(p0);

		// @1 carries the DTYPE discriminator text, "Person" or "User", and is marked not nullable.
		var p1 = cmd.CreateParameter();
		p1.ParameterName = "@1";
		p1.Direction = ParameterDirection.Input;
		p1.IsNullable = false;
		cmd.Parameters.Add(p1);

		// @2, @4, @21 and @27 are nullable Int64 slots. BindParameters fills them through
		// BindForeignKey for users and leaves them at the default for plain persons.
		var p2 = cmd.CreateParameter();
		p2.ParameterName = "@2";
		p2.Direction = ParameterDirection.Input;
		p2.DbType = DbType.Int64;
		p2.IsNullable = true;
		cmd.Parameters.Add(p2);

		var p3 = cmd.CreateParameter();
		p3.ParameterName = "@3";
		p3.Direction = ParameterDirection.Input;
		p3.DbType = DbType.DateTime;
		p3.IsNullable = true;
		cmd.Parameters.Add(p3);

		var p4 = cmd.CreateParameter();
		p4.ParameterName = "@4";
		p4.Direction = ParameterDirection.Input;
		p4.DbType = DbType.Int64;
		p4.IsNullable = true;
		cmd.Parameters.Add(p4);

		// @5 and @6 hold the current geolocation as single-precision floats, matching the float?
		// values bound to them.
		var p5 = cmd.CreateParameter();
		p5.ParameterName = "@5";
		p5.Direction = ParameterDirection.Input;
		p5.DbType = DbType.Single;
		p5.IsNullable = true;
		cmd.Parameters.Add(p5);

		var p6 = cmd.CreateParameter();
		p6.ParameterName = "@6";
		p6.Direction = ParameterDirection.Input;
		p6.DbType = DbType.Single;
		p6.IsNullable = true;
		cmd.Parameters.Add(p6);

		var p7 = cmd.CreateParameter();
		p7.ParameterName = "@7";
		p7.Direction = ParameterDirection.Input;
		p7.DbType = DbType.DateTime;
		p7.IsNullable = true;
		cmd.Parameters.Add(p7);

		var p8 = cmd.CreateParameter();
		p8.ParameterName = "@8";
		p8.Direction = ParameterDirection.Input;
		p8.IsNullable = true;
		cmd.Parameters.Add(p8);

		var p9 = cmd.CreateParameter();
		p9.ParameterName = "@9";
		p9.Direction = ParameterDirection.Input;
		p9.DbType = DbType.DateTime;
		p9.IsNullable = true;
		cmd.Parameters.Add(p9);

		// @10 and @18 are the Int32 attempt counters for logins and for password resets.
		var p10 = cmd.CreateParameter();
		p10.ParameterName = "@10";
		p10.Direction = ParameterDirection.Input;
		p10.DbType = DbType.Int32;
		p10.IsNullable = true;
		cmd.Parameters.Add(p10);

		var p11 = cmd.CreateParameter();
		p11.ParameterName = "@11";
		p11.Direction = ParameterDirection.Input;
		p11.IsNullable = true;
		cmd.Parameters.Add(p11);

		var p12 = cmd.CreateParameter();
		p12.ParameterName = "@12";
		p12.Direction = ParameterDirection.Input;
		p12.IsNullable = true;
		cmd.Parameters.Add(p12);

		var p13 = cmd.CreateParameter();
		p13.ParameterName = "@13";
		p13.Direction = ParameterDirection.Input;
		p13.IsNullable = true;
		cmd.Parameters.Add(p13);

		var p14 = cmd.CreateParameter();
		p14.ParameterName = "@14";
		p14.Direction = ParameterDirection.Input;
		p14.IsNullable = true;
		cmd.Parameters.Add(p14);

		var p15 = cmd.CreateParameter();
		p15.ParameterName = "@15";
		p15.Direction = ParameterDirection.Input;
		p15.IsNullable = true;
		cmd.Parameters.Add(p15);

		var p16 = cmd.CreateParameter();
		p16.ParameterName = "@16";
		p16.Direction = ParameterDirection.Input;
		p16.IsNullable = true;
		cmd.Parameters.Add(p16);

		var p17 = cmd.CreateParameter();
		p17.ParameterName = "@17";
		p17.Direction = ParameterDirection.Input;
		p17.DbType = DbType.DateTime;
		p17.IsNullable = true;
		cmd.Parameters.Add(p17);

		var p18 = cmd.CreateParameter();
		p18.ParameterName = "@18";
		p18.Direction = ParameterDirection.Input;
		p18.DbType = DbType.Int32;
		p18.IsNullable = true;
		cmd.Parameters.Add(p18);

		var p19 = cmd.CreateParameter();
		p19.ParameterName = "@19";
		p19.Direction = ParameterDirection.Input;
		p19.DbType = DbType.DateTime;
		p19.IsNullable = true;
		cmd.Parameters.Add(p19);

		var p20 = cmd.CreateParameter();
		p20.ParameterName = "@20";
		p20.Direction = ParameterDirection.Input;
		p20.IsNullable = true;
		cmd.Parameters.Add(p20);

		var p21 = cmd.CreateParameter();
		p21.ParameterName = "@21";
		p21.Direction = ParameterDirection.Input;
		p21.DbType = DbType.Int64;
		p21.IsNullable = true;
		cmd.Parameters.Add(p21);

		var p22 = cmd.CreateParameter();
		p22.ParameterName = "@22";
		p22.Direction = ParameterDirection.Input;
		p22.DbType = DbType.DateTime;
		p22.IsNullable = true;
		cmd.Parameters.Add(p22);

		// @23 is the ServiceUser flag, typed Boolean.
		var p23 = cmd.CreateParameter();
		p23.ParameterName = "@23";
		p23.Direction = ParameterDirection.Input;
		p23.DbType = DbType.Boolean;
		p23.IsNullable = true;
		cmd.Parameters.Add(p23);

		var p24 = cmd.CreateParameter();
		p24.ParameterName = "@24";
		p24.Direction = ParameterDirection.Input;
		p24.IsNullable = true;
		cmd.Parameters.Add(p24);

		var p25 = cmd.CreateParameter();
		p25.ParameterName = "@25";
		p25.Direction = ParameterDirection.Input;
		p25.DbType = DbType.DateTime;
		p25.IsNullable = true;
		cmd.Parameters.Add(p25);

		var p26 = cmd.CreateParameter();
		p26.ParameterName = "@26";
		p26.Direction = ParameterDirection.Input;
		p26.DbType = DbType.DateTime;
		p26.IsNullable = true;
		cmd.Parameters.Add(p26);

		var p27 = cmd.CreateParameter();
		p27.ParameterName = "@27";
		p27.Direction = ParameterDirection.Input;
		p27.DbType = DbType.Int64;
		p27.IsNullable = true;
		cmd.Parameters.Add(p27);

		var p28 = cmd.CreateParameter();
		p28.ParameterName = "@28";
		p28.Direction = ParameterDirection.Input;
		p28.IsNullable = true;
		cmd.Parameters.Add(p28);

		// @29 is the SyncId, Int64, filled by BindSyncId from the model's own Id. That value is
		// separate from the row key in @0.
		var p29 = cmd.CreateParameter();
		p29.ParameterName = "@29";
		p29.Direction = ParameterDirection.Input;
		p29.DbType = DbType.Int64;
		p29.IsNullable = true;
		cmd.Parameters.Add(p29);

		// @30, SyncStatus, is Int32. It is one of only four parameters marked not nullable; the
		// others are @0, @1 and @59.
		var p30 = cmd.CreateParameter();
		p30.ParameterName = "@30";
		p30.Direction = ParameterDirection.Input;
		p30.DbType = DbType.Int32;
		p30.IsNullable = false;
		cmd.Parameters.Add(p30);

		// @31 to @38 are the flattened Address fields. @34 and @35 take enum values, and @37 takes
		// the Validated flag.
		var p31 = cmd.CreateParameter();
		p31.ParameterName = "@31";
		p31.Direction = ParameterDirection.Input;
		p31.IsNullable = true;
		cmd.Parameters.Add(p31);

		var p32 = cmd.CreateParameter();
		p32.ParameterName = "@32";
		p32.Direction = ParameterDirection.Input;
		p32.IsNullable = true;
		cmd.Parameters.Add(p32);

		var p33 = cmd.CreateParameter();
		p33.ParameterName = "@33";
		p33.Direction = ParameterDirection.Input;
		p33.IsNullable = true;
		cmd.Parameters.Add(p33);

		var p34 = cmd.CreateParameter();
		p34.ParameterName = "@34";
		p34.Direction = ParameterDirection.Input;
		p34.IsNullable = true;
		cmd.Parameters.Add(p34);

		var p35 = cmd.CreateParameter();
		p35.ParameterName = "@35";
		p35.Direction = ParameterDirection.Input;
		p35.IsNullable = true;
		cmd.Parameters.Add(p35);

		var p36 = cmd.CreateParameter();
		p36.ParameterName = "@36";
		p36.Direction = ParameterDirection.Input;
		p36.IsNullable = true;
		cmd.Parameters.Add(p36);

		var p37 = cmd.CreateParameter();
		p37.ParameterName = "@37";
		p37.Direction = ParameterDirection.Input;
		p37.DbType = DbType.Boolean;
		p37.IsNullable = true;
		cmd.Parameters.Add(p37);

		var p38 = cmd.CreateParameter();
		p38.ParameterName = "@38";
		p38.Direction = ParameterDirection.Input;
		p38.IsNullable = true;
		cmd.Parameters.Add(p38);

		// @39 and @40 are the address geolocation, typed Single like @5 and @6.
		var p39 = cmd.CreateParameter();
		p39.ParameterName = "@39";
		p39.Direction = ParameterDirection.Input;
		p39.DbType = DbType.Single;
		p39.IsNullable = true;
		cmd.Parameters.Add(p39);

		var p40 = cmd.CreateParameter();
		p40.ParameterName = "@40";
		p40.Direction = ParameterDirection.Input;
		p40.DbType = DbType.Single;
		p40.IsNullable = true;
		cmd.Parameters.Add(p40);

		// @41 to @48 are the flattened ContactInfo fields, and @49 to @58 are the person's own
		// text fields.
		var p41 = cmd.CreateParameter();
		p41.ParameterName = "@41";
		p41.Direction = ParameterDirection.Input;
		p41.IsNullable = true;
		cmd.Parameters.Add(p41);

		var p42 = cmd.CreateParameter();
		p42.ParameterName = "@42";
		p42.Direction = ParameterDirection.Input;
		p42.IsNullable = true;
		cmd.Parameters.Add(p42);

		var p43 = cmd.CreateParameter();
		p43.ParameterName = "@43";
		p43.Direction = ParameterDirection.Input;
		p43.IsNullable = true;
		cmd.Parameters.Add(p43);

		var p44 = cmd.CreateParameter();
		p44.ParameterName = "@44";
		p44.Direction = ParameterDirection.Input;
		p44.IsNullable = true;
		cmd.Parameters.Add(p44);

		var p45 = cmd.CreateParameter();
		p45.ParameterName = "@45";
		p45.Direction = ParameterDirection.Input;
		p45.IsNullable = true;
		cmd.Parameters.Add(p45);

		var p46 = cmd.CreateParameter();
		p46.ParameterName = "@46";
		p46.Direction = ParameterDirection.Input;
		p46.IsNullable = true;
		cmd.Parameters.Add(p46);

		var p47 = cmd.CreateParameter();
		p47.ParameterName = "@47";
		p47.Direction = ParameterDirection.Input;
		p47.IsNullable = true;
		cmd.Parameters.Add(p47);

		var p48 = cmd.CreateParameter();
		p48.ParameterName = "@48";
		p48.Direction = ParameterDirection.Input;
		p48.IsNullable = true;
		cmd.Parameters.Add(p48);

		var p49 = cmd.CreateParameter();
		p49.ParameterName = "@49";
		p49.Direction = ParameterDirection.Input;
		p49.IsNullable = true;
		cmd.Parameters.Add(p49);

		var p50 = cmd.CreateParameter();
		p50.ParameterName = "@50";
		p50.Direction = ParameterDirection.Input;
		p50.IsNullable = true;
		cmd.Parameters.Add(p50);

		var p51 = cmd.CreateParameter();
		p51.ParameterName = "@51";
		p51.Direction = ParameterDirection.Input;
		p51.IsNullable = true;
		cmd.Parameters.Add(p51);

		var p52 = cmd.CreateParameter();
		p52.ParameterName = "@52";
		p52.Direction = ParameterDirection.Input;
		p52.IsNullable = true;
		cmd.Parameters.Add(p52);

		var p53 = cmd.CreateParameter();
		p53.ParameterName = "@53";
		p53.Direction = ParameterDirection.Input;
		p53.IsNullable = true;
		cmd.Parameters.Add(p53);

		var p54 = cmd.CreateParameter();
		p54.ParameterName = "@54";
		p54.Direction = ParameterDirection.Input;
		p54.IsNullable = true;
		cmd.Parameters.Add(p54);

		var p55 = cmd.CreateParameter();
		p55.ParameterName = "@55";
		p55.Direction = ParameterDirection.Input;
		p55.IsNullable = true;
		cmd.Parameters.Add(p55);

		var p56 = cmd.CreateParameter();
		p56.ParameterName = "@56";
		p56.Direction = ParameterDirection.Input;
		p56.IsNullable = true;
		cmd.Parameters.Add(p56);

		var p57 = cmd.CreateParameter();
		p57.ParameterName = "@57";
		p57.Direction = ParameterDirection.Input;
		p57.IsNullable = true;
		cmd.Parameters.Add(p57);

		var p58 = cmd.CreateParameter();
		p58.ParameterName = "@58";
		p58.Direction = ParameterDirection.Input;
		p58.IsNullable = true;
		cmd.Parameters.Add(p58);

		// @59, UseEntityTimeZone, is Boolean and not nullable. It is bound from a plain bool on
		// Person_DTO.
		var p59 = cmd.CreateParameter();
		p59.ParameterName = "@59";
		p59.Direction = ParameterDirection.Input;
		p59.DbType = DbType.Boolean;
		p59.IsNullable = false;
		cmd.Parameters.Add(p59);

		var p60 = cmd.CreateParameter();
		p60.ParameterName = "@60";
		p60.Direction = ParameterDirection.Input;
		p60.IsNullable = true;
		cmd.Parameters.Add(p60);

		// @61 to @63 are the Defined flags, which record whether the Address, ContactInfo and
		// OrganizationStructure parts were present on the model.
		var p61 = cmd.CreateParameter();
		p61.ParameterName = "@61";
		p61.Direction = ParameterDirection.Input;
		p61.DbType = DbType.Boolean;
		p61.IsNullable = true;
		cmd.Parameters.Add(p61);

		var p62 = cmd.CreateParameter();
		p62.ParameterName = "@62";
		p62.Direction = ParameterDirection.Input;
		p62.DbType = DbType.Boolean;
		p62.IsNullable = true;
		cmd.Parameters.Add(p62);

		var p63 = cmd.CreateParameter();
		p63.ParameterName = "@63";
		p63.Direction = ParameterDirection.Input;
		p63.DbType = DbType.Boolean;
		p63.IsNullable = true;
		cmd.Parameters.Add(p63);

		// @64 is the last slot. The parameter count must stay at 65 to match the placeholders in
		// both SQL strings.
		var p64 = cmd.CreateParameter();
		p64.ParameterName = "@64";
		p64.Direction = ParameterDirection.Input;
		p64.IsNullable = true;
		cmd.Parameters.Add(p64);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// The Person block binds all 65 slots: its own fields come from the DTO, and the user-only
		// columns get default or null values. After this block every parameter has been assigned.
		if (model is Person_DTO m_Person)
		{
			// @0 receives the key chosen by the caller, not a value read from the model.
			BindId(cmd.Parameters[0], id);
			// Marks the row as a plain person; the User blocks below replace this with "User".
			BindDiscriminator(cmd.Parameters[1], "Person");
			// Columns 2 to 28 belong to users only, so a plain person gets default values here.
			// For these nullable value types and strings the default is null.
			BindValue(cmd.Parameters[2], "AuthenticationProviderId", typeof(long?), default(long?));
			BindValue(cmd.Parameters[3], "Created", typeof(DateTime?), default(DateTime?));
			BindValue(cmd.Parameters[4], "CreatedById", typeof(long?), default(long?));
			BindValue(cmd.Parameters[5], "CurrentGeolocation_Geolocation_Latitude", typeof(float?), default(float?));
			BindValue(cmd.Parameters[6], "CurrentGeolocation_Geolocation_Longitude", typeof(float?), default(float?));
			BindValue(cmd.Parameters[7], "CurrentGeolocation_Reported", typeof(DateTime?), default(DateTime?));
			BindValue(cmd.Parameters[8], "IdpUserId", typeof(string), default(string));
			BindValue(cmd.Parameters[9], "LastLogin", typeof(DateTime?), default(DateTime?));
			// LoginAttempts is passed null here rather than a number; the User block supplies the
			// real count.
			BindValue(cmd.Parameters[10], "LoginAttempts", typeof(int), null);
			BindValue(cmd.Parameters[11], "MobileSession_MobileApplicationId", typeof(string), default(string));
			BindValue(cmd.Parameters[12], "MobileSession_MobileDeviceToken", typeof(string), default(string));
			BindValue(cmd.Parameters[13], "Name", typeof(string), default(string));
			BindValue(cmd.Parameters[14], "OrganizationStructure_Company", typeof(string), default(string));
			BindValue(cmd.Parameters[15], "OrganizationStructure_Division", typeof(string), default(string));
			BindValue(cmd.Parameters[16], "OrganizationStructure_Number", typeof(string), default(string));
			BindValue(cmd.Parameters[17], "PasswordModified", typeof(DateTime?), default(DateTime?));
			BindValue(cmd.Parameters[18], "PasswordResetAttempts", typeof(int), null);
			BindValue(cmd.Parameters[19], "PasswordResetCreated", typeof(DateTime?), default(DateTime?));
			BindValue(cmd.Parameters[20], "RegistrationNotes", typeof(string), default(string));
			BindValue(cmd.Parameters[21], "RequestedById", typeof(long?), default(long?));
			BindValue(cmd.Parameters[22], "RulesAccepted", typeof(DateTime?), default(DateTime?));
			BindValue(cmd.Parameters[23], "ServiceUser", typeof(bool), null);
			BindValue(cmd.Parameters[24], "Status", typeof(UserStatus?), default(UserStatus?));
			BindValue(cmd.Parameters[25], "StatusChanged", typeof(DateTime?), default(DateTime?));
			BindValue(cmd.Parameters[26], "Updated", typeof(DateTime?), default(DateTime?));
			BindValue(cmd.Parameters[27], "UpdatedById", typeof(long?), default(long?));
			BindValue(cmd.Parameters[28], "Uuid", typeof(string), default(string));
			// SyncId comes from the DTO's Id, and SyncStatus is derived from the whole model. Both
			// go through inherited helpers rather than BindValue.
			BindSyncId(cmd.Parameters[29], m_Person.Id);
			BindSyncStatus(cmd.Parameters[30], m_Person);
			// The ?. operator turns a missing Address into null for every address column. For
			// example, a person with no Address binds null to each of @31 through @38.
			BindValue(cmd.Parameters[31], "Address_Address1", typeof(string), m_Person.Address?.Address1);
			BindValue(cmd.Parameters[32], "Address_Address2", typeof(string), m_Person.Address?.Address2);
			BindValue(cmd.Parameters[33], "Address_City", typeof(string), m_Person.Address?.City);
			BindValue(cmd.Parameters[34], "Address_Country", typeof(InternationalCountry?), m_Person.Address?.Country);
			BindValue(cmd.Parameters[35], "Address_Region", typeof(InternationalRegion?), m_Person.Address?.Region);
			BindValue(cmd.Parameters[36], "Address_Region2", typeof(string), m_Person.Address?.Region2);
			BindValue(cmd.Parameters[37], "Address_Validated", typeof(bool?), m_Person.Address?.Validated);
			BindValue(cmd.Parameters[38], "Address_ZipCode", typeof(string), m_Person.Address?.ZipCode);
			// AddressGeolocation and ContactInfo follow the same rule: if the part is missing,
			// each of its columns gets null.
			BindValue(cmd.Parameters[39], "AddressGeolocation_Latitude", typeof(float?), m_Person.AddressGeolocation?.Latitude);
			BindValue(cmd.Parameters[40], "AddressGeolocation_Longitude", typeof(float?), m_Person.AddressGeolocation?.Longitude);
			BindValue(cmd.Parameters[41], "ContactInfo_Email", typeof(string), m_Person.ContactInfo?.Email);
			BindValue(cmd.Parameters[42], "ContactInfo_Email2", typeof(string), m_Person.ContactInfo?.Email2);
			BindValue(cmd.Parameters[43], "ContactInfo_Fax", typeof(string), m_Person.ContactInfo?.Fax);
			BindValue(cmd.Parameters[44], "ContactInfo_Mobile", typeof(string), m_Person.ContactInfo?.Mobile);
			BindValue(cmd.Parameters[45], "ContactInfo_Pager", typeof(string), m_Person.ContactInfo?.Pager);
			BindValue(cmd.Parameters[46], "ContactInfo_Phone", typeof(string), m_Person.ContactInfo?.Phone);
			BindValue(cmd.Parameters[47], "ContactInfo_TextMessage", typeof(string), m_Person.ContactInfo?.TextMessage);
			BindValue(cmd.Parameters[48], "ContactInfo_WebSite", typeof(string), m_Person.ContactInfo?.WebSite);
			BindValue(cmd.Parameters[49], "Description", typeof(string), m_Person.Description);
			BindValue(cmd.Parameters[50], "FirstName", typeof(string), m_Person.FirstName);
			BindValue(cmd.Parameters[51], "FullName", typeof(string), m_Person.FullName);
			BindValue(cmd.Parameters[52], "FullNameOnly", typeof(string), m_Person.FullNameOnly);
			BindValue(cmd.Parameters[53], "LastName", typeof(string), m_Person.LastName);
			BindValue(cmd.Parameters[54], "MiddleName", typeof(string), m_Person.MiddleName);
			BindValue(cmd.Parameters[55], "PersonType", typeof(string), m_Person.PersonType);
			BindValue(cmd.Parameters[56], "Salutation", typeof(string), m_Person.Salutation);
			BindValue(cmd.Parameters[57], "Suffix", typeof(string), m_Person.Suffix);
			BindValue(cmd.Parameters[58], "TimeZone", typeof(string), m_Person.TimeZone);
			BindValue(cmd.Parameters[59], "UseEntityTimeZone", typeof(bool), m_Person.UseEntityTimeZone);
			// ReleaseNotesAcknowledged and DefaultViewId are user-only columns, so a plain person
			// binds null to them.
			BindValue(cmd.Parameters[60], "ReleaseNotesAcknowledged", typeof(string), default(string));
			// The Defined flags are true when the part exists and null, not false, when it is
			// missing. Address and ContactInfo are checked on the person. OrganizationStructure is
			// left null here and set by the User block.
			BindValue(cmd.Parameters[61], "Address_Defined", typeof(bool?), m_Person.Address != null ? true : null);
			BindValue(cmd.Parameters[62], "ContactInfo_Defined", typeof(bool?), m_Person.ContactInfo != null ? true : null);
			BindValue(cmd.Parameters[63], "OrganizationStructure_Defined", typeof(bool), null);
			BindValue(cmd.Parameters[64], "DefaultViewId", typeof(string), default(string));
		}
		// Runs after the Person block and overwrites only the discriminator and the user columns 2
		// to 28, 60, 63 and 64. The key, sync, address, contact and name slots are bound only in
		// the Person block, so they keep whatever that block set.
		if (model is User_DTO m_User)
		{
			BindDiscriminator(cmd.Parameters[1], "User");
			// A foreign key takes the referenced object and the target table name, and resolves it
			// through modelSet and idSet instead of binding a raw value.
			BindForeignKey(cmd.Parameters[2], "AuthenticationProviderId", "AuthenticationProvider", m_User.AuthenticationProvider, modelSet, idSet);
			BindValue(cmd.Parameters[3], "Created", typeof(DateTime?), m_User.Created);
			// CreatedBy, RequestedBy and UpdatedBy all point back into the Person table itself.
			BindForeignKey(cmd.Parameters[4], "CreatedById", "Person", m_User.CreatedBy, modelSet, idSet);
			// A coordinate is bound only if both ?. steps find an object; a missing
			// CurrentGeolocation or a missing inner Geolocation gives null.
			BindValue(cmd.Parameters[5], "CurrentGeolocation_Geolocation_Latitude", typeof(float?), m_User.CurrentGeolocation?.Geolocation?.Latitude);
			BindValue(cmd.Parameters[6], "CurrentGeolocation_Geolocation_Longitude", typeof(float?), m_User.CurrentGeolocation?.Geolocation?.Longitude);
			BindValue(cmd.Parameters[7], "CurrentGeolocation_Reported", typeof(DateTime?), m_User.CurrentGeolocation?.Reported);
			BindValue(cmd.Parameters[8], "IdpUserId", typeof(string), m_User.IdpUserId);
			BindValue(cmd.Parameters[9], "LastLogin", typeof(DateTime?), m_User.LastLogin);
			// The attempt counters, and ServiceUser below, now get real values in place of the
			// nulls the Person block bound.
			BindValue(cmd.Parameters[10], "LoginAttempts", typeof(int), m_User.LoginAttempts);
			BindValue(cmd.Parameters[11], "MobileSession_MobileApplicationId", typeof(string), m_User.MobileSession?.MobileApplicationId);
			BindValue(cmd.Parameters[12], "MobileSession_MobileDeviceToken", typeof(string), m_User.MobileSession?.MobileDeviceToken);
			BindValue(cmd.Parameters[13], "Name", typeof(string), m_User.Name);
			BindValue(cmd.Parameters[14], "OrganizationStructure_Company", typeof(string), m_User.OrganizationStructure?.Company);
			BindValue(cmd.Parameters[15], "OrganizationStructure_Division", typeof(string), m_User.OrganizationStructure?.Division);
			BindValue(cmd.Parameters[16], "OrganizationStructure_Number", typeof(string), m_User.OrganizationStructure?.Number);
			BindValue(cmd.Parameters[17], "PasswordModified", typeof(DateTime?), m_User.PasswordModified);
			BindValue(cmd.Parameters[18], "PasswordResetAttempts", typeof(int), m_User.PasswordResetAttempts);
			BindValue(cmd.Parameters[19], "PasswordResetCreated", typeof(DateTime?), m_User.PasswordResetCreated);
			BindValue(cmd.Parameters[20], "RegistrationNotes", typeof(string), m_User.RegistrationNotes);
			BindForeignKey(cmd.Parameters[21], "RequestedById", "Person", m_User.RequestedBy, modelSet, idSet);
			BindValue(cmd.Parameters[22], "RulesAccepted", typeof(DateTime?), m_User.RulesAccepted);
			BindValue(cmd.Parameters[23], "ServiceUser", typeof(bool), m_User.ServiceUser);
			BindValue(cmd.Parameters[24], "Status", typeof(UserStatus?), m_User.Status);
			BindValue(cmd.Parameters[25], "StatusChanged", typeof(DateTime?), m_User.StatusChanged);
			BindValue(cmd.Parameters[26], "Updated", typeof(DateTime?), m_User.Updated);
			BindForeignKey(cmd.Parameters[27], "UpdatedById", "Person", m_User.UpdatedBy, modelSet, idSet);
			BindValue(cmd.Parameters[28], "Uuid", typeof(string), m_User.Uuid);
			// ReleaseNotesAcknowledged and DefaultViewId replace the nulls bound for plain persons
			// in slots @60 and @64.
			BindValue(cmd.Parameters[60], "ReleaseNotesAcknowledged", typeof(string), m_User.ReleaseNotesAcknowledged);
			// True when OrganizationStructure is present, otherwise null, matching the other
			// Defined flags.
			BindValue(cmd.Parameters[63], "OrganizationStructure_Defined", typeof(bool?), m_User.OrganizationStructure != null ? true : null);
			BindValue(cmd.Parameters[64], "DefaultViewId", typeof(string), m_User.DefaultViewId);
		}
		// User_MDTO changes only the discriminator to "User"; every other slot keeps whatever the
		// earlier blocks bound.
		if (model is User_MDTO m_User_2)
		{
			BindDiscriminator(cmd.Parameters[1], "User");
		}
	}
}
