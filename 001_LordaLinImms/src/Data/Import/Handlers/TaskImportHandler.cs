/*
 * Builds the parameterised INSERT and UPDATE statements that write Task rows during import. It
 * fills their parameters from any of the listed task DTO types, which all share the one Task table
 * and are told apart by the DTYPE column. Both statements get the same 56 parameters from
 * CreateCommandParameters, added in a fixed order, so BindParameters addresses them by position
 * rather than by name. When the model is a Task_DTO, BindParameters fills every column from the
 * common members with subclass-only columns nulled; each matching subtype branch then overwrites
 * the discriminator and its own columns. The UPDATE changes a row only when at least one stored
 * column differs from the incoming values.
 */
#nullable disable
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using LordaLin.Imms.Client;


namespace LordaLin.Imms.Data.Import.Handlers
{

	/// <summary>
	/// Import handler for the Task aggregate root and all of its subclasses.
	/// Inherits from SyncIdImportHandler because Task has SyncId and SyncStatus metadata columns.
	/// </summary>
	internal sealed class TaskImportHandler : SyncIdImportHandler
	{
		/// <summary>
		/// Passes the table name "Task" and the DTO types this handler is built for to the base
		/// class; every listed type except Task_DTO itself has its own branch in BindParameters
		/// that writes its DTYPE value.
		/// </summary>
		internal TaskImportHandler() : base(
			"Task",
			typeof(DeviceTask_DTO),
			typeof(ImmsTask_DTO),
			typeof(PMTask_DTO),
			typeof(PMTask_MDTO),
			typeof(SRFormTask_DTO),
			typeof(Task_DTO),
			typeof(WTFormTask_DTO)
		)
		{
		}


		// =====================================================================
		//	INSERT Command
		// =====================================================================

		protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
		{
			// The command object comes from the caller's factory; this method only sets its text
			// and parameters.
			var cmd = dbCommandFactory();
			// The column list and the VALUES list must stay aligned one to one: 56 columns against
			// @0 to @17 and then @19 to @56. Because there is no @18, the nineteenth column,
			// Progress, receives @19. Adding a column means adding it at the same position here,
			// in the UPDATE, in CreateCommandParameters and in BindParameters.
			cmd.CommandText = string.Concat(new[] {
				"INSERT INTO Task (\"Id\", \"AllowOverride\", \"Color\", \"Created\", \"CreatedById\", \"Description\", \"ExternalNumber\", \"FirstProgress\", \"FormId\", \"FormDataId\", \"FormImageId\", \"LastCompletionUpdateId\", \"LastModified\", \"Moved\", \"Name\", \"Optional\", \"OrderNum\", \"Orphaned\", \"Progress\", \"Repeating\", \"Status\", \"StatusReasonId\", \"TaskSetId\", \"TaskTemplateId\", \"UnitOfMeasure\", \"UnitsEstimate\", \"Updated\", \"UpdatedById\", \"Uuid\", \"DTYPE\", \"Completed\", \"CompletedById\", \"SRFormTask_SrId\", \"WtId\", \"AssetId\", \"Comment\", \"DueDate\", \"DeviceId\", \"FollowupSrId\", \"LocationId\", \"ImmsTask_SrId\", \"CertificationDate\", \"CertifiedById\", \"FormResult\", \"FormSavedById\", \"FormSavedDate\", \"RuleId\", \"SyncId\", \"SyncStatus\", \"EstimatedMinutes\", \"DeviceBuildId\", \"CalendarDurationDays\", \"PlannedStart\", \"WorkDurationMinutes\", \"ReferencedModelVersion\", \"TimesCompleted\") ",
				"VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, @49, @50, @51, @52, @53, @54, @55, @56)"
			 });
			// The SQL refers to parameters by name, while BindParameters reaches them by index, so
			// every name used in the text must exist in the collection built here.
			CreateCommandParameters(cmd);
			return cmd;
		}


		// =====================================================================
		//	UPDATE Command
		// =====================================================================

		protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
		{
			var cmd = dbCommandFactory();
			// Updates row @0 only when its stored values differ from the incoming ones. The EXISTS
			// subquery reads the current Task row through its unqualified column names, removes
			// the parameter row with EXCEPT, and is empty when they match. EXCEPT treats two NULLs
			// as equal, so a column that is NULL on both sides is not a change, which a plain <>
			// test would miss. For example, if only Name differs, one row survives, EXISTS is true
			// and the row is rewritten; if nothing differs, zero rows are affected.
			cmd.CommandText = string.Concat(new[] {
				"UPDATE Task SET \"AllowOverride\" = @1, \"Color\" = @2, \"Created\" = @3, \"CreatedById\" = @4, \"Description\" = @5, \"ExternalNumber\" = @6, \"FirstProgress\" = @7, \"FormId\" = @8, \"FormDataId\" = @9, \"FormImageId\" = @10, \"LastCompletionUpdateId\" = @11, \"LastModified\" = @12, \"Moved\" = @13, \"Name\" = @14, \"Optional\" = @15, \"OrderNum\" = @16, \"Orphaned\" = @17, \"Progress\" = @19, \"Repeating\" = @20, \"Status\" = @21, \"StatusReasonId\" = @22, \"TaskSetId\" = @23, \"TaskTemplateId\" = @24, \"UnitOfMeasure\" = @25, \"UnitsEstimate\" = @26, \"Updated\" = @27, \"UpdatedById\" = @28, \"Uuid\" = @29, \"DTYPE\" = @30, \"Completed\" = @31, \"CompletedById\" = @32, \"SRFormTask_SrId\" = @33, \"WtId\" = @34, \"AssetId\" = @35, \"Comment\" = @36, \"DueDate\" = @37, \"DeviceId\" = @38, \"FollowupSrId\" = @39, \"LocationId\" = @40, \"ImmsTask_SrId\" = @41, \"CertificationDate\" = @42, \"CertifiedById\" = @43, \"FormResult\" = @44, \"FormSavedById\" = @45, \"FormSavedDate\" = @46, \"RuleId\" = @47, \"SyncId\" = @48, \"SyncStatus\" = @49, \"EstimatedMinutes\" = @50, \"DeviceBuildId\" = @51, \"CalendarDurationDays\" = @52, \"PlannedStart\" = @53, \"WorkDurationMinutes\" = @54, \"ReferencedModelVersion\" = @55, \"TimesCompleted\" = @56 WHERE Id = @0 ",
				"AND EXISTS (SELECT \"AllowOverride\", \"Color\", \"Created\", \"CreatedById\", \"Description\", \"ExternalNumber\", \"FirstProgress\", \"FormId\", \"FormDataId\", \"FormImageId\", \"LastCompletionUpdateId\", \"LastModified\", \"Moved\", \"Name\", \"Optional\", \"OrderNum\", \"Orphaned\", \"Progress\", \"Repeating\", \"Status\", \"StatusReasonId\", \"TaskSetId\", \"TaskTemplateId\", \"UnitOfMeasure\", \"UnitsEstimate\", \"Updated\", \"UpdatedById\", \"Uuid\", \"DTYPE\", \"Completed\", \"CompletedById\", \"SRFormTask_SrId\", \"WtId\", \"AssetId\", \"Comment\", \"DueDate\", \"DeviceId\", \"FollowupSrId\", \"LocationId\", \"ImmsTask_SrId\", \"CertificationDate\", \"CertifiedById\", \"FormResult\", \"FormSavedById\", \"FormSavedDate\", \"RuleId\", \"SyncId\", \"SyncStatus\", \"EstimatedMinutes\", \"DeviceBuildId\", \"CalendarDurationDays\", \"PlannedStart\", \"WorkDurationMinutes\", \"ReferencedModelVersion\", \"TimesCompleted\" ",
				"EXCEPT ",
				"SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, @49, @50, @51, @52, @53, @54, @55, @56)"
			 });
			// Shares the exact parameter set of the INSERT, so one binder serves both statements.
			// Here @0 appears only in the WHERE clause, and every other parameter appears twice:
			// once in SET and once in the EXCEPT select.
			CreateCommandParameters(cmd);
			return cmd;
		}


		// =====================================================================
		//	Shared Parameter Setup
		// =====================================================================

		private static void CreateCommandParameters(DbCommand cmd)
		{
			// @0 : Id (bigint) -- PK. Not nullable.
			var p0 = cmd.CreateParameter();
			// @0 is added first so it sits at index 0, where BindId writes the row key. Each later
			// Add fixes the index BindParameters uses, so inserting a parameter in the middle
			// shifts every index after it.
			p0.ParameterName = "@0";
			p0.Direction = ParameterDirection.Input;
			p0.DbType = DbType.Int64;
			p0.IsNullable = false;
			cmd.Parameters.Add(p0);

			// @1 : AllowOverride (bool). Not nullable.
			var p1 = cmd.CreateParameter();
			p1.ParameterName = "@1";
			p1.Direction = ParameterDirection.Input;
			p1.DbType = DbType.Boolean;
			p1.IsNullable = false;
			cmd.Parameters.Add(p1);

			// @2 : Color (int). Nullable.
			var p2 = cmd.CreateParameter();
			p2.ParameterName = "@2";
			p2.Direction = ParameterDirection.Input;
			p2.DbType = DbType.Int32;
			p2.IsNullable = true;
			cmd.Parameters.Add(p2);

			// @3 : Created (DateTime). Nullable.
			var p3 = cmd.CreateParameter();
			p3.ParameterName = "@3";
			p3.Direction = ParameterDirection.Input;
			p3.DbType = DbType.DateTime;
			p3.IsNullable = true;
			cmd.Parameters.Add(p3);

			// @4 : CreatedById (FK -> Person). Nullable.
			var p4 = cmd.CreateParameter();
			// Foreign-key columns such as CreatedById are typed Int64, the same as the key in @0.
			p4.ParameterName = "@4";
			p4.Direction = ParameterDirection.Input;
			p4.DbType = DbType.Int64;
			p4.IsNullable = true;
			cmd.Parameters.Add(p4);

			// @5 : Description (string). Nullable.
			var p5 = cmd.CreateParameter();
			// String columns such as Description get no DbType here; only the name, direction and
			// nullability are fixed when the parameter is created.
			p5.ParameterName = "@5";
			p5.Direction = ParameterDirection.Input;
			p5.IsNullable = true;
			cmd.Parameters.Add(p5);

			// @6 : ExternalNumber (string). Nullable.
			var p6 = cmd.CreateParameter();
			p6.ParameterName = "@6";
			p6.Direction = ParameterDirection.Input;
			p6.IsNullable = true;
			cmd.Parameters.Add(p6);

			// @7 : FirstProgress (DateTime). Nullable.
			var p7 = cmd.CreateParameter();
			p7.ParameterName = "@7";
			p7.Direction = ParameterDirection.Input;
			p7.DbType = DbType.DateTime;
			p7.IsNullable = true;
			cmd.Parameters.Add(p7);

			// @8 : FormId (FK -> WorkForm). Nullable.
			var p8 = cmd.CreateParameter();
			p8.ParameterName = "@8";
			p8.Direction = ParameterDirection.Input;
			p8.DbType = DbType.Int64;
			p8.IsNullable = true;
			cmd.Parameters.Add(p8);

			// @9 : FormDataId (FK -> WorkFormData). Nullable.
			var p9 = cmd.CreateParameter();
			p9.ParameterName = "@9";
			p9.Direction = ParameterDirection.Input;
			p9.DbType = DbType.Int64;
			p9.IsNullable = true;
			cmd.Parameters.Add(p9);

			// @10 : FormImageId (FK -> WorkFormImage). Nullable.
			var p10 = cmd.CreateParameter();
			p10.ParameterName = "@10";
			p10.Direction = ParameterDirection.Input;
			p10.DbType = DbType.Int64;
			p10.IsNullable = true;
			cmd.Parameters.Add(p10);

			// @11 : LastCompletionUpdateId (FK -> EntityUpdate). Nullable.
			var p11 = cmd.CreateParameter();
			p11.ParameterName = "@11";
			p11.Direction = ParameterDirection.Input;
			p11.DbType = DbType.Int64;
			p11.IsNullable = true;
			cmd.Parameters.Add(p11);

			// @12 : LastModified (DateTime). Nullable.
			var p12 = cmd.CreateParameter();
			p12.ParameterName = "@12";
			p12.Direction = ParameterDirection.Input;
			p12.DbType = DbType.DateTime;
			p12.IsNullable = true;
			cmd.Parameters.Add(p12);

			// @13 : Moved (bool). Not nullable.
			var p13 = cmd.CreateParameter();
			p13.ParameterName = "@13";
			p13.Direction = ParameterDirection.Input;
			p13.DbType = DbType.Boolean;
			p13.IsNullable = false;
			cmd.Parameters.Add(p13);

			// @14 : Name (string). Nullable.
			var p14 = cmd.CreateParameter();
			p14.ParameterName = "@14";
			p14.Direction = ParameterDirection.Input;
			p14.IsNullable = true;
			cmd.Parameters.Add(p14);

			// @15 : Optional (bool). Not nullable.
			var p15 = cmd.CreateParameter();
			p15.ParameterName = "@15";
			p15.Direction = ParameterDirection.Input;
			p15.DbType = DbType.Boolean;
			p15.IsNullable = false;
			cmd.Parameters.Add(p15);

			// @16 : OrderNum (int). Not nullable.
			var p16 = cmd.CreateParameter();
			p16.ParameterName = "@16";
			p16.Direction = ParameterDirection.Input;
			p16.DbType = DbType.Int32;
			p16.IsNullable = false;
			cmd.Parameters.Add(p16);

			// @17 : Orphaned (bool). Not nullable.
			var p17 = cmd.CreateParameter();
			p17.ParameterName = "@17";
			p17.Direction = ParameterDirection.Input;
			p17.DbType = DbType.Boolean;
			p17.IsNullable = false;
			cmd.Parameters.Add(p17);

			// @19 : Progress (int). Nullable.
			var p19 = cmd.CreateParameter();
			// After @17 the names jump to @19, so from here on a parameter's index is one less
			// than the number in its name. This one sits at index 18, which is why BindParameters
			// writes Progress to cmd.Parameters[18].
			p19.ParameterName = "@19";
			p19.Direction = ParameterDirection.Input;
			p19.DbType = DbType.Int32;
			p19.IsNullable = true;
			cmd.Parameters.Add(p19);

			// @20 : Repeating (bool). Not nullable.
			var p20 = cmd.CreateParameter();
			p20.ParameterName = "@20";
			p20.Direction = ParameterDirection.Input;
			p20.DbType = DbType.Boolean;
			p20.IsNullable = false;
			cmd.Parameters.Add(p20);

			// @21 : Status (TaskStatus). Nullable.
			var p21 = cmd.CreateParameter();
			// Status is bound with an enum type in BindParameters and, like UnitOfMeasure and
			// FormResult, gets no DbType here.
			p21.ParameterName = "@21";
			p21.Direction = ParameterDirection.Input;
			p21.IsNullable = true;
			cmd.Parameters.Add(p21);

			// @22 : StatusReasonId (FK -> TaskStatusReason). Nullable.
			var p22 = cmd.CreateParameter();
			p22.ParameterName = "@22";
			p22.Direction = ParameterDirection.Input;
			p22.DbType = DbType.Int64;
			p22.IsNullable = true;
			cmd.Parameters.Add(p22);

			// @23 : TaskSetId (FK -> TaskSet). Nullable.
			var p23 = cmd.CreateParameter();
			p23.ParameterName = "@23";
			p23.Direction = ParameterDirection.Input;
			p23.DbType = DbType.Int64;
			p23.IsNullable = true;
			cmd.Parameters.Add(p23);

			// @24 : TaskTemplateId (FK -> TaskTemplate). Nullable.
			var p24 = cmd.CreateParameter();
			p24.ParameterName = "@24";
			p24.Direction = ParameterDirection.Input;
			p24.DbType = DbType.Int64;
			p24.IsNullable = true;
			cmd.Parameters.Add(p24);

			// @25 : UnitOfMeasure (MeasureUnit). Nullable.
			var p25 = cmd.CreateParameter();
			p25.ParameterName = "@25";
			p25.Direction = ParameterDirection.Input;
			p25.IsNullable = true;
			cmd.Parameters.Add(p25);

			// @26 : UnitsEstimate (double). Nullable.
			var p26 = cmd.CreateParameter();
			p26.ParameterName = "@26";
			p26.Direction = ParameterDirection.Input;
			p26.DbType = DbType.Double;
			p26.IsNullable = true;
			cmd.Parameters.Add(p26);

			// @27 : Updated (DateTime). Nullable.
			var p27 = cmd.CreateParameter();
			p27.ParameterName = "@27";
			p27.Direction = ParameterDirection.Input;
			p27.DbType = DbType.DateTime;
			p27.IsNullable = true;
			cmd.Parameters.Add(p27);

			// @28 : UpdatedById (FK -> Person). Nullable.
			var p28 = cmd.CreateParameter();
			p28.ParameterName = "@28";
			p28.Direction = ParameterDirection.Input;
			p28.DbType = DbType.Int64;
			p28.IsNullable = true;
			cmd.Parameters.Add(p28);

			// @29 : Uuid (string). Nullable.
			var p29 = cmd.CreateParameter();
			p29.ParameterName = "@29";
			p29.Direction = ParameterDirection.Input;
			p29.IsNullable = true;
			cmd.Parameters.Add(p29);

			// @30 : DTYPE (discriminator). Not nullable.
			var p30 = cmd.CreateParameter();
			// DTYPE sits at index 29. BindDiscriminator writes it once in the base block and may
			// overwrite it in each later matching branch, so its final value depends on the order
			// of the type checks.
			p30.ParameterName = "@30";
			p30.Direction = ParameterDirection.Input;
			p30.IsNullable = false;
			cmd.Parameters.Add(p30);

			// @31 : Completed (DateTime). Nullable.
			var p31 = cmd.CreateParameter();
			p31.ParameterName = "@31";
			p31.Direction = ParameterDirection.Input;
			p31.DbType = DbType.DateTime;
			p31.IsNullable = true;
			cmd.Parameters.Add(p31);

			// @32 : CompletedById (FK -> Person). Nullable.
			var p32 = cmd.CreateParameter();
			p32.ParameterName = "@32";
			p32.Direction = ParameterDirection.Input;
			p32.DbType = DbType.Int64;
			p32.IsNullable = true;
			cmd.Parameters.Add(p32);

			// @33 : SRFormTask_SrId (FK -> SR); value comes from SRFormTask_DTO.Sr.
			var p33 = cmd.CreateParameter();
			// @33 lives at index 32. The base block nulls it and only the SRFormTask branch fills
			// it, so other task types write null to this column.
			p33.ParameterName = "@33";
			p33.Direction = ParameterDirection.Input;
			p33.DbType = DbType.Int64;
			p33.IsNullable = true;
			cmd.Parameters.Add(p33);

			// @34 : WtId (FK -> WT); value comes from WTFormTask_DTO.Wt.
			var p34 = cmd.CreateParameter();
			p34.ParameterName = "@34";
			p34.Direction = ParameterDirection.Input;
			p34.DbType = DbType.Int64;
			p34.IsNullable = true;
			cmd.Parameters.Add(p34);

			// @35 : AssetId (FK -> Asset); value comes from ImmsTask_DTO.Asset. Nullable.
			var p35 = cmd.CreateParameter();
			p35.ParameterName = "@35";
			p35.Direction = ParameterDirection.Input;
			p35.DbType = DbType.Int64;
			p35.IsNullable = true;
			cmd.Parameters.Add(p35);

			// @36 : Comment (string) -- ImmsTask_DTO.Comment. Nullable text.
			var p36 = cmd.CreateParameter();
			p36.ParameterName = "@36";
			p36.Direction = ParameterDirection.Input;
			p36.IsNullable = true;
			cmd.Parameters.Add(p36);

			// @37 : DueDate (DateTime). Nullable.
			var p37 = cmd.CreateParameter();
			p37.ParameterName = "@37";
			p37.Direction = ParameterDirection.Input;
			p37.DbType = DbType.DateTime;
			p37.IsNullable = true;
			cmd.Parameters.Add(p37);

			// @38 : DeviceId (FK -> Device) -- value comes from ImmsTask_DTO.Device.
			var p38 = cmd.CreateParameter();
			p38.ParameterName = "@38";
			p38.Direction = ParameterDirection.Input;
			p38.DbType = DbType.Int64;
			p38.IsNullable = true;
			cmd.Parameters.Add(p38);

			// @39 : FollowupSrId (FK -> SR) -- value comes from ImmsTask_DTO.FollowupSR.
			var p39 = cmd.CreateParameter();
			p39.ParameterName = "@39";
			p39.Direction = ParameterDirection.Input;
			p39.DbType = DbType.Int64;
			p39.IsNullable = true;
			cmd.Parameters.Add(p39);

			// @40 : LocationId (FK -> Location) -- value comes from ImmsTask_DTO.Location.
			var p40 = cmd.CreateParameter();
			p40.ParameterName = "@40";
			p40.Direction = ParameterDirection.Input;
			p40.DbType = DbType.Int64;
			p40.IsNullable = true;
			cmd.Parameters.Add(p40);

			// @41 : ImmsTask_SrId (FK -> SR) -- value comes from ImmsTask_DTO.Sr.
			var p41 = cmd.CreateParameter();
			p41.ParameterName = "@41";
			p41.Direction = ParameterDirection.Input;
			p41.DbType = DbType.Int64;
			p41.IsNullable = true;
			cmd.Parameters.Add(p41);

			// @42 : CertificationDate (DateTime) -- PMTask_DTO.CertificationDate. Nullable.
			var p42 = cmd.CreateParameter();
			p42.ParameterName = "@42";
			p42.Direction = ParameterDirection.Input;
			p42.DbType = DbType.DateTime;
			p42.IsNullable = true;
			cmd.Parameters.Add(p42);

			// @43 : CertifiedById (FK -> Person) -- PMTask_DTO.CertifiedBy. Nullable.
			var p43 = cmd.CreateParameter();
			p43.ParameterName = "@43";
			p43.Direction = ParameterDirection.Input;
			p43.DbType = DbType.Int64;
			p43.IsNullable = true;
			cmd.Parameters.Add(p43);

			// @44 : FormResult (WorkFormResult) -- PMTask_DTO.FormResult. Nullable.
			var p44 = cmd.CreateParameter();
			p44.ParameterName = "@44";
			p44.Direction = ParameterDirection.Input;
			p44.IsNullable = true;
			cmd.Parameters.Add(p44);

			// @45 : FormSavedById (FK -> Person) -- PMTask_DTO.FormSavedBy. Nullable.
			var p45 = cmd.CreateParameter();
			p45.ParameterName = "@45";
			p45.Direction = ParameterDirection.Input;
			p45.DbType = DbType.Int64;
			p45.IsNullable = true;
			cmd.Parameters.Add(p45);

			// @46 : FormSavedDate (DateTime) -- PMTask_DTO.FormSavedDate. Nullable.
			var p46 = cmd.CreateParameter();
			p46.ParameterName = "@46";
			p46.Direction = ParameterDirection.Input;
			p46.DbType = DbType.DateTime;
			p46.IsNullable = true;
			cmd.Parameters.Add(p46);

			// @47 : RuleId (FK -> PMRule) -- PMTask_DTO.Rule. Nullable.
			var p47 = cmd.CreateParameter();
			p47.ParameterName = "@47";
			p47.Direction = ParameterDirection.Input;
			p47.DbType = DbType.Int64;
			p47.IsNullable = true;
			cmd.Parameters.Add(p47);

			// @48 : SyncId (bigint). Nullable.
			var p48 = cmd.CreateParameter();
			// SyncId, at index 47, is filled by BindSyncId from the model's own Id, not from the
			// id argument that fills @0, so the row stores both values.
			p48.ParameterName = "@48";
			p48.Direction = ParameterDirection.Input;
			p48.DbType = DbType.Int64;
			p48.IsNullable = true;
			cmd.Parameters.Add(p48);

			// @49 : SyncStatus (SyncStatus). Not nullable.
			var p49 = cmd.CreateParameter();
			// SyncStatus is declared Int32 and bound at index 48 by BindSyncStatus, which receives
			// the whole model rather than a single member.
			p49.ParameterName = "@49";
			p49.Direction = ParameterDirection.Input;
			p49.DbType = DbType.Int32;
			p49.IsNullable = false;
			cmd.Parameters.Add(p49);

			// @50 : EstimatedMinutes (int) -- Task_DTO.EstimatedMinutes. Not nullable.
			var p50 = cmd.CreateParameter();
			p50.ParameterName = "@50";
			p50.Direction = ParameterDirection.Input;
			p50.DbType = DbType.Int32;
			p50.IsNullable = false;
			cmd.Parameters.Add(p50);

			// @51 : DeviceBuildId (int) -- ImmsTask_DTO.DeviceBuildId. Nullable.
			var p51 = cmd.CreateParameter();
			// DeviceBuildId is nullable here; the base block writes null and only the ImmsTask
			// branch supplies a value, at index 50.
			p51.ParameterName = "@51";
			p51.Direction = ParameterDirection.Input;
			p51.DbType = DbType.Int32;
			p51.IsNullable = true;
			cmd.Parameters.Add(p51);

			// @52 : CalendarDurationDays (int) -- Task_DTO.CalendarDurationDays. Not nullable.
			var p52 = cmd.CreateParameter();
			p52.ParameterName = "@52";
			p52.Direction = ParameterDirection.Input;
			p52.DbType = DbType.Int32;
			p52.IsNullable = false;
			cmd.Parameters.Add(p52);

			// @53 : PlannedStart (DateTime) -- Task_DTO.PlannedStart. Nullable.
			var p53 = cmd.CreateParameter();
			p53.ParameterName = "@53";
			p53.Direction = ParameterDirection.Input;
			p53.DbType = DbType.DateTime;
			p53.IsNullable = true;
			cmd.Parameters.Add(p53);

			// @54 : WorkDurationMinutes (int) -- Task_DTO.WorkDurationMinutes. Not nullable.
			var p54 = cmd.CreateParameter();
			p54.ParameterName = "@54";
			p54.Direction = ParameterDirection.Input;
			p54.DbType = DbType.Int32;
			p54.IsNullable = false;
			cmd.Parameters.Add(p54);

			// @55 : ReferencedModelVersion (int) -- ImmsTask_DTO.ReferencedModelVersion. Nullable.
			var p55 = cmd.CreateParameter();
			p55.ParameterName = "@55";
			p55.Direction = ParameterDirection.Input;
			p55.DbType = DbType.Int32;
			p55.IsNullable = true;
			cmd.Parameters.Add(p55);

			// @56 : TimesCompleted (int) -- Task_DTO.TimesCompleted. Not nullable.
			var p56 = cmd.CreateParameter();
			// @56 is the last parameter added, at index 55, which gives 56 parameters in all,
			// matching the 56 columns of the INSERT.
			p56.ParameterName = "@56";
			p56.Direction = ParameterDirection.Input;
			p56.DbType = DbType.Int32;
			p56.IsNullable = false;
			cmd.Parameters.Add(p56);
		}


		// =====================================================================
		//	Parameter Binding
		//
		//	Handles all Task subtypes under the single Task table.
		//	The base Task branch binds every column, with subclass-only columns set to null.
		//	Subclass branches then overwrite the discriminator and their own columns:
		//	- "ImmsTask"      → Asset, Comment, Device, FollowupSR, Location, Sr, DeviceBuildId, ReferencedModelVersion
		//	- "DeviceTask"    → no additional columns
		//	- "PMTask"        → CertificationDate, CertifiedBy, FormResult, FormSavedBy, FormSavedDate, Rule
		//	- "SRFormTask"    → Sr
		//	- "WTFormTask"    → Wt
		//	- PMTask_MDTO     → discriminator "PMTask", no additional columns
		// =====================================================================

		protected override void BindParameters(DbCommand cmd, long id, IClassCode model,
			IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
		{
			// The base columns and the key are bound only inside this block. The subtype branches
			// below write just their own indices, so every other parameter's value comes from
			// here, and the index used for each column is the position from
			// CreateCommandParameters, not the number in its name.
			if (model is Task_DTO taskModel)
			{
				// ===== < Column 0: Id > ===============================================================
				BindId(cmd.Parameters[0], id);

				// ===== < Column 1: AllowOverride > ====================================================
				BindValue(cmd.Parameters[1], "AllowOverride", typeof(bool), taskModel.AllowOverride);

				// ===== < Column 2: Color > ============================================================
				BindValue(cmd.Parameters[2], "Color", typeof(int?), taskModel.Color);

				// ===== < Column 3: Created > ==========================================================
				BindValue(cmd.Parameters[3], "Created", typeof(DateTime?), taskModel.Created);

				// ===== < Column 4: CreatedById > ======================================================
				BindForeignKey(cmd.Parameters[4], "CreatedById", "Person", taskModel.CreatedBy, modelSet, idSet);

				// ===== < Column 5: Description > ======================================================
				BindValue(cmd.Parameters[5], "Description", typeof(string), taskModel.Description);

				// ===== < Column 6: ExternalNumber > ===================================================
				BindValue(cmd.Parameters[6], "ExternalNumber", typeof(string), taskModel.ExternalNumber);

				// ===== < Column 7: FirstProgress > ====================================================
				BindValue(cmd.Parameters[7], "FirstProgress", typeof(DateTime?), taskModel.FirstProgress);

				// ===== < Column 8: FormId > ===========================================================
				BindForeignKey(cmd.Parameters[8], "FormId", "WorkForm", taskModel.Form, modelSet, idSet);

				// ===== < Column 9: FormDataId > =======================================================
				BindForeignKey(cmd.Parameters[9], "FormDataId", "WorkFormData", taskModel.FormData, modelSet, idSet);

				// ===== < Column 10: FormImageId > =====================================================
				BindForeignKey(cmd.Parameters[10], "FormImageId", "WorkFormImage", taskModel.FormImage, modelSet, idSet);

				// ===== < Column 11: LastCompletionUpdateId > ==========================================
				BindForeignKey(
					cmd.Parameters[11],
					"LastCompletionUpdateId",
					"EntityUpdate",
					taskModel.LastCompletionUpdate,
					modelSet,
					idSet);

				// ===== < Column 12: LastModified > ====================================================
				BindValue(cmd.Parameters[12], "LastModified", typeof(DateTime?), taskModel.LastModified);

				// ===== < Column 13: Moved > ===========================================================
				BindValue(cmd.Parameters[13], "Moved", typeof(bool), taskModel.Moved);

				// ===== < Column 14: Name > ============================================================
				BindValue(cmd.Parameters[14], "Name", typeof(string), taskModel.Name);

				// ===== < Column 15: Optional > ========================================================
				BindValue(cmd.Parameters[15], "Optional", typeof(bool), taskModel.Optional);

				// ===== < Column 16: OrderNum > ========================================================
				BindValue(cmd.Parameters[16], "OrderNum", typeof(int), taskModel.OrderNum);

				// ===== < Column 17: Orphaned > ========================================================
				BindValue(cmd.Parameters[17], "Orphaned", typeof(bool), taskModel.Orphaned);

				// ===== < Column 18: Progress > =======================================================
				BindValue(cmd.Parameters[18], "Progress", typeof(int?), taskModel.Progress);

				// ===== < Column 19: Repeating > =======================================================
				BindValue(cmd.Parameters[19], "Repeating", typeof(bool), taskModel.Repeating);

				// ===== < Column 20: Status > ==========================================================
				BindValue(cmd.Parameters[20], "Status", typeof(TaskStatus?), taskModel.Status);

				// ===== < Column 21: StatusReasonId > ==================================================
				BindForeignKey(
					cmd.Parameters[21],
					"StatusReasonId",
					"TaskStatusReason",
					taskModel.StatusReason,
					modelSet,
					idSet);

				// ===== < Column 22: TaskSetId > =======================================================
				BindForeignKey(
					cmd.Parameters[22],
					"TaskSetId",
					"TaskSet",
					taskModel.TaskSet,
					modelSet,
					idSet);

				// ===== < Column 23: TaskTemplateId > ==================================================
				BindForeignKey(
					cmd.Parameters[23],
					"TaskTemplateId",
					"TaskTemplate",
					taskModel.TaskTemplate,
					modelSet,
					idSet);

				// ===== < Column 24: UnitOfMeasure > ===================================================
				BindValue(cmd.Parameters[24], "UnitOfMeasure", typeof(MeasureUnit?), taskModel.UnitOfMeasure);

				// ===== < Column 25: UnitsEstimate > ===================================================
				BindValue(cmd.Parameters[25], "UnitsEstimate", typeof(double?), taskModel.UnitsEstimate);

				// ===== < Column 26: Updated > =========================================================
				BindValue(cmd.Parameters[26], "Updated", typeof(DateTime?), taskModel.Updated);

				// ===== < Column 27: UpdatedById > =====================================================
				BindForeignKey(cmd.Parameters[27], "UpdatedById", "Person", taskModel.UpdatedBy, modelSet, idSet);

				// ===== < Column 28: Uuid > ============================================================
				BindValue(cmd.Parameters[28], "Uuid", typeof(string), taskModel.Uuid);

				// ===== < Column 29: DTYPE > ===========================================================
				// -- Discriminator. Set to "Task" for base Task; overwritten by the subtype branches below.
				BindDiscriminator(cmd.Parameters[29], "Task");

				// ===== < Column 30: Completed > =======================================================
				BindValue(cmd.Parameters[30], "Completed", typeof(DateTime?), taskModel.Completed);

				// ===== < Column 31: CompletedById > ===================================================
				BindForeignKey(
					cmd.Parameters[31],
					"CompletedById",
					"Person",
					taskModel.CompletedBy,
					modelSet,
					idSet);

				// ===== < Columns 32 - 46: subclass columns, cleared for the base type > ===============
				BindValue(cmd.Parameters[32], "SRFormTask_SrId", typeof(long?), null);
				// Index 33 (@34, WtId) stays null unless the WTFormTask branch overwrites it. Each
				// null in this run is the value kept by a task type that does not own that column.
				BindValue(cmd.Parameters[33], "WtId", typeof(long?), null);
				// Indices 34 to 40, except DueDate at 36, are the ImmsTask columns, and the
				// ImmsTask branch rebinds every one of them.
				BindValue(cmd.Parameters[34], "AssetId", typeof(long?), null);
				BindValue(cmd.Parameters[35], "Comment", typeof(string), null);
				// DueDate is the only column in this run bound from the base model, so every task
				// type writes its own due date, and no subtype branch touches index 36.
				BindValue(cmd.Parameters[36], "DueDate", typeof(DateTime?), taskModel.DueDate);
				BindValue(cmd.Parameters[37], "DeviceId", typeof(long?), null);
				BindValue(cmd.Parameters[38], "FollowupSrId", typeof(long?), null);
				BindValue(cmd.Parameters[39], "LocationId", typeof(long?), null);
				BindValue(cmd.Parameters[40], "ImmsTask_SrId", typeof(long?), null);
				// Indices 41 to 46 are the PMTask columns and are filled only by the PMTask_DTO
				// branch. The PMTask_MDTO branch writes just the discriminator and leaves them as
				// bound here.
				BindValue(cmd.Parameters[41], "CertificationDate", typeof(DateTime?), null);
				BindValue(cmd.Parameters[42], "CertifiedById", typeof(long?), null);
				BindValue(cmd.Parameters[43], "FormResult", typeof(WorkFormResult?), null);
				BindValue(cmd.Parameters[44], "FormSavedById", typeof(long?), null);
				BindValue(cmd.Parameters[45], "FormSavedDate", typeof(DateTime?), null);
				BindValue(cmd.Parameters[46], "RuleId", typeof(long?), null);

				// ===== < Column 47: SyncId > ==========================================================
				BindSyncId(cmd.Parameters[47], taskModel.Id);

				// ===== < Column 48: SyncStatus > =====================================================
				BindSyncStatus(cmd.Parameters[48], taskModel);

				// ===== < Column 49: EstimatedMinutes > ================================================
				BindValue(cmd.Parameters[49], "EstimatedMinutes", typeof(int), taskModel.EstimatedMinutes);

				// ===== < Column 50: DeviceBuildId > ===================================================
				BindValue(cmd.Parameters[50], "DeviceBuildId", typeof(int), null);

				// ===== < Column 51: CalendarDurationDays > ============================================
				BindValue(cmd.Parameters[51], "CalendarDurationDays", typeof(int), taskModel.CalendarDurationDays);

				// ===== < Column 52: PlannedStart > ====================================================
				BindValue(cmd.Parameters[52], "PlannedStart", typeof(DateTime?), taskModel.PlannedStart);

				// ===== < Column 53: WorkDurationMinutes > =============================================
				BindValue(cmd.Parameters[53], "WorkDurationMinutes", typeof(int), taskModel.WorkDurationMinutes);

				// ===== < Column 54: ReferencedModelVersion > ==========================================
				BindValue(cmd.Parameters[54], "ReferencedModelVersion", typeof(int?), null);

				// ===== < Column 55: TimesCompleted > ==================================================
				BindValue(cmd.Parameters[55], "TimesCompleted", typeof(int), taskModel.TimesCompleted);
			}

			// The type checks are separate ifs, not else-if, so a model that is an instance of
			// several listed types runs every matching branch in this order, and the last
			// BindDiscriminator call decides DTYPE. For a PMTask_DTO, for example, the base block
			// writes "Task" and the PMTask branch then replaces it with "PMTask".
			if (model is ImmsTask_DTO immsTaskModel)
			{
				// ===== < Column 29: DTYPE > ===========================================================
				BindDiscriminator(cmd.Parameters[29], "ImmsTask");

				// ===== < Column 34: AssetId > =========================================================
				BindForeignKey(
					cmd.Parameters[34],
					"AssetId",
					"Asset",
					immsTaskModel.Asset,
					modelSet,
					idSet);

				// ===== < Column 35: Comment > =========================================================
				BindValue(cmd.Parameters[35], "Comment", typeof(string), immsTaskModel.Comment);

				// ===== < Column 37: DeviceId > ========================================================
				BindForeignKey(
					cmd.Parameters[37],
					"DeviceId",
					"Device",
					immsTaskModel.Device,
					modelSet,
					idSet);

				// ===== < Column 38: FollowupSrId > ====================================================
				BindForeignKey(
					cmd.Parameters[38],
					"FollowupSrId",
					"SR",
					immsTaskModel.FollowupSR,
					modelSet,
					idSet);

				// ===== < Column 39: LocationId > ======================================================
				BindForeignKey(
					cmd.Parameters[39],
					"LocationId",
					"Location",
					immsTaskModel.Location,
					modelSet,
					idSet);

				// ===== < Column 40: ImmsTask_SrId > ===================================================
				BindForeignKey(
					cmd.Parameters[40],
					"ImmsTask_SrId",
					"SR",
					immsTaskModel.Sr,
					modelSet,
					idSet);

				// ===== < Column 50: DeviceBuildId > ===================================================
				BindValue(cmd.Parameters[50], "DeviceBuildId", typeof(int), immsTaskModel.DeviceBuildId);

				// ===== < Column 54: ReferencedModelVersion > ==========================================
				BindValue(cmd.Parameters[54], "ReferencedModelVersion", typeof(int?), immsTaskModel.ReferencedModelVersion);
			}

			// DeviceTask owns no extra columns, so this branch only changes DTYPE. Because it
			// comes after the ImmsTask branch, its value replaces "ImmsTask" for a model that
			// matches both.
			if (model is DeviceTask_DTO)
			{
				// ===== < Column 29: DTYPE > ===========================================================
				BindDiscriminator(cmd.Parameters[29], "DeviceTask");
			}


			// Binds the six PMTask columns at indices 41 to 46. Because @18 is missing, these are
			// parameters @42 through @47.
			if (model is PMTask_DTO pmTaskModel)
			{
				// ===== < Column 29: DTYPE > ===========================================================
				BindDiscriminator(cmd.Parameters[29], "PMTask");

				// ===== < Column 41: CertificationDate > ===============================================
				BindValue(cmd.Parameters[41], "CertificationDate", typeof(DateTime?), pmTaskModel.CertificationDate);

				// ===== < Column 42: CertifiedById > ===================================================
				BindForeignKey(
					cmd.Parameters[42],
					"CertifiedById",
					"Person",
					pmTaskModel.CertifiedBy,
					modelSet,
					idSet);

				// ===== < Column 43: FormResult > ======================================================
				BindValue(cmd.Parameters[43], "FormResult", typeof(WorkFormResult?), pmTaskModel.FormResult);

				// ===== < Column 44: FormSavedById > ===================================================
				BindForeignKey(
					cmd.Parameters[44],
					"FormSavedById",
					"Person",
					pmTaskModel.FormSavedBy,
					modelSet,
					idSet);

				// ===== < Column 45: FormSavedDate > ====================================================
				BindValue(cmd.Parameters[45], "FormSavedDate", typeof(DateTime?), pmTaskModel.FormSavedDate);

				// ===== < Column 46: RuleId > ==========================================================
				BindForeignKey(
					cmd.Parameters[46],
					"RuleId",
					"PMRule",
					pmTaskModel.Rule,
					modelSet,
					idSet);
			}


			// Fills index 32 (@33, SRFormTask_SrId). The ImmsTask Sr reference uses a separate
			// column at index 40, so the two SR links never share a parameter.
			if (model is SRFormTask_DTO srFormTaskModel)
			{
				// ===== < Column 29: DTYPE > ===========================================================
				BindDiscriminator(cmd.Parameters[29], "SRFormTask");

				// ===== < Column 32: SRFormTask_SrId > =================================================
				BindForeignKey(
					cmd.Parameters[32],
					"SRFormTask_SrId",
					"SR",
					srFormTaskModel.Sr,
					modelSet,
					idSet);
			}


			// Fills index 33 (@34, WtId) from the Wt reference, naming "WT" as the target table.
			if (model is WTFormTask_DTO wtFormTaskModel)
			{
				// ===== < Column 29: DTYPE > ===========================================================
				BindDiscriminator(cmd.Parameters[29], "WTFormTask");

				// ===== < Column 33: WtId > ============================================================
				BindForeignKey(
					cmd.Parameters[33],
					"WtId",
					"WT",
					wtFormTaskModel.Wt,
					modelSet,
					idSet);
			}


			// As the last check, this branch has the final say on DTYPE for a PMTask_MDTO. It
			// writes "PMTask", the same value as PMTask_DTO, so both are stored under one
			// discriminator, and it binds no other columns.
			if (model is PMTask_MDTO)
			{
				// ===== < Column 29: DTYPE > ===========================================================
				BindDiscriminator(cmd.Parameters[29], "PMTask");
			}
		}
	}


}
