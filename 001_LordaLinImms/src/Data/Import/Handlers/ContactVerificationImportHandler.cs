/*
 * Writes contact-verification DTOs into the local ContactVerification table. The base type and its
 * email and mobile variants share the table and are told apart by DTYPE. The insert and update
 * statements use one list of fourteen positional parameters, and BindParameters fills them by
 * index. Two of those parameters are foreign keys to Person and PointOfContact.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
	internal sealed class ContactVerificationImportHandler : SyncIdImportHandler
	{
		internal ContactVerificationImportHandler() : base(
			"ContactVerification",
			typeof(ContactVerification_DTO),
			typeof(EmailVerification_DTO),
			typeof(MobileVerification_DTO)) { }

		protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
		{
			var cmd = dbCommandFactory();
			// The columns are in alphabetical order after the three sync columns, so DTYPE falls
			// at position @7 in the middle rather than last; parameter indexes follow this order.
			cmd.CommandText = "INSERT OR REPLACE INTO ContactVerification (\"Id\", \"SyncId\", \"SyncStatus\", \"Challenge\", \"ChallengeAttempts\", \"Description\", \"Destination\", \"DTYPE\", \"PersonId\", \"PocId\", \"State\", \"Type\", \"Updated\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
		{
			var cmd = dbCommandFactory();
			// Updated is part of the EXCEPT comparison, so a changed timestamp alone is enough to
			// rewrite an otherwise equal row. When every value matches, including matching NULLs,
			// no row is written.
			cmd.CommandText = "UPDATE OR REPLACE ContactVerification SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Challenge\" = @3, \"ChallengeAttempts\" = @4, \"Description\" = @5, \"Destination\" = @6, \"DTYPE\" = @7, \"PersonId\" = @8, \"PocId\" = @9, \"State\" = @10, \"Type\" = @11, \"Updated\" = @12, \"Uuid\" = @13 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Challenge\", \"ChallengeAttempts\", \"Description\", \"Destination\", \"DTYPE\", \"PersonId\", \"PocId\", \"State\", \"Type\", \"Updated\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		private static void CreateCommandParameters(DbCommand cmd)
		{
			var p0 = cmd.CreateParameter();
			p0.ParameterName = "@0";
			p0.Direction = System.Data.ParameterDirection.Input;
			p0.DbType = System.Data.DbType.Int64;
			p0.IsNullable = false;
			cmd.Parameters.Add(p0);

			var p1 = cmd.CreateParameter();
			p1.ParameterName = "@1";
			p1.Direction = System.Data.ParameterDirection.Input;
			p1.DbType = System.Data.DbType.Int64;
			p1.IsNullable = true;
			cmd.Parameters.Add(p1);

			var p2 = cmd.CreateParameter();
			p2.ParameterName = "@2";
			p2.Direction = System.Data.ParameterDirection.Input;
			p2.DbType = System.Data.DbType.Int32;
			p2.IsNullable = false;
			cmd.Parameters.Add(p2);

			var p3 = cmd.CreateParameter();
			p3.ParameterName = "@3";
			p3.Direction = System.Data.ParameterDirection.Input;
			// DbType.String not set: Allow inference based on parameter value.
			p3.IsNullable = true;
			cmd.Parameters.Add(p3);

			// ChallengeAttempts is a non-nullable Int32, which matches the plain int it is bound
			// from.
			var p4 = cmd.CreateParameter();
			p4.ParameterName = "@4";
			p4.Direction = System.Data.ParameterDirection.Input;
			p4.DbType = System.Data.DbType.Int32;
			p4.IsNullable = false;
			cmd.Parameters.Add(p4);

			var p5 = cmd.CreateParameter();
			p5.ParameterName = "@5";
			p5.Direction = System.Data.ParameterDirection.Input;
			// DbType.String not set: Allow inference based on parameter value.
			p5.IsNullable = true;
			cmd.Parameters.Add(p5);

			var p6 = cmd.CreateParameter();
			p6.ParameterName = "@6";
			p6.Direction = System.Data.ParameterDirection.Input;
			// DbType.String not set: Allow inference based on parameter value.
			p6.IsNullable = true;
			cmd.Parameters.Add(p6);

			// @7 receives the discriminator name rather than a DTO field.
			var p7 = cmd.CreateParameter();
			p7.ParameterName = "@7";
			p7.Direction = System.Data.ParameterDirection.Input;
			// DbType.String not set: Allow inference based on parameter value.
			p7.IsNullable = false;
			cmd.Parameters.Add(p7);

			// @8 and @9 are nullable Int64 slots for the resolved Person and PointOfContact keys.
			var p8 = cmd.CreateParameter();
			p8.ParameterName = "@8";
			p8.Direction = System.Data.ParameterDirection.Input;
			p8.DbType = System.Data.DbType.Int64;
			p8.IsNullable = true;
			cmd.Parameters.Add(p8);

			var p9 = cmd.CreateParameter();
			p9.ParameterName = "@9";
			p9.Direction = System.Data.ParameterDirection.Input;
			p9.DbType = System.Data.DbType.Int64;
			p9.IsNullable = true;
			cmd.Parameters.Add(p9);

			// State and Type are bound from nullable enum types, so their database type comes from
			// the value the base binder supplies.
			var p10 = cmd.CreateParameter();
			p10.ParameterName = "@10";
			p10.Direction = System.Data.ParameterDirection.Input;
			// DbType.String not set: Allow inference based on parameter value.
			p10.IsNullable = true;
			cmd.Parameters.Add(p10);

			var p11 = cmd.CreateParameter();
			p11.ParameterName = "@11";
			p11.Direction = System.Data.ParameterDirection.Input;
			// DbType.String not set: Allow inference based on parameter value.
			p11.IsNullable = true;
			cmd.Parameters.Add(p11);

			// Updated is a nullable DateTime that carries the DTO's DateTime? value.
			var p12 = cmd.CreateParameter();
			p12.ParameterName = "@12";
			p12.Direction = System.Data.ParameterDirection.Input;
			p12.DbType = System.Data.DbType.DateTime;
			p12.IsNullable = true;
			cmd.Parameters.Add(p12);

			var p13 = cmd.CreateParameter();
			p13.ParameterName = "@13";
			p13.Direction = System.Data.ParameterDirection.Input;
			// DbType.String not set: Allow inference based on parameter value.
			p13.IsNullable = true;
			cmd.Parameters.Add(p13);

		}

		/// <summary>
		/// The ContactVerification_DTO block binds all fourteen parameters. The email and mobile
		/// checks that follow are separate ifs, and each rewrites only parameter 7. A model that
		/// passes the base check and a subtype check ends with the subtype name in DTYPE.
		/// </summary>
		protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
		{
			if (model is ContactVerification_DTO contactVerification_DTO)
			{
				// The local id goes into Id, and the DTO's Id is stored as SyncId.
				BindId(cmd.Parameters[0], id);
				BindSyncId(cmd.Parameters[1], contactVerification_DTO.Id);
				BindSyncStatus(cmd.Parameters[2], contactVerification_DTO);
						BindValue(cmd.Parameters[3], "Challenge", typeof(string), contactVerification_DTO.Challenge);
						BindValue(cmd.Parameters[4], "ChallengeAttempts", typeof(int), contactVerification_DTO.ChallengeAttempts);
						BindValue(cmd.Parameters[5], "Description", typeof(string), contactVerification_DTO.Description);
						BindValue(cmd.Parameters[6], "Destination", typeof(string), contactVerification_DTO.Destination);
						// This base name is written first so that the subtype blocks below can
						// replace it.
						BindDiscriminator(cmd.Parameters[7], nameof(ContactVerification));

						BindForeignKey(cmd.Parameters[8], "PersonId", "Person", contactVerification_DTO.Person, modelSet: modelSet, idSet: idSet);
						// The Poc property resolves against the PointOfContact table even though
						// the column is named PocId.
						BindForeignKey(cmd.Parameters[9], "PocId", "PointOfContact", contactVerification_DTO.Poc, modelSet: modelSet, idSet: idSet);
						BindValue(cmd.Parameters[10], "State", typeof(ContactState?), contactVerification_DTO.State);
						BindValue(cmd.Parameters[11], "Type", typeof(ContactType?), contactVerification_DTO.Type);
						BindValue(cmd.Parameters[12], "Updated", typeof(DateTime?), contactVerification_DTO.Updated);
						BindValue(cmd.Parameters[13], "Uuid", typeof(string), contactVerification_DTO.Uuid);
					}

			// If this model does not also pass the ContactVerification_DTO check, only the
			// discriminator is bound.
			if (model is EmailVerification_DTO emailVerification_DTO)
			{
						BindDiscriminator(cmd.Parameters[7], nameof(EmailVerification));

			}

			if (model is MobileVerification_DTO mobileVerification_DTO)
			{
						BindDiscriminator(cmd.Parameters[7], nameof(MobileVerification));

			}

		}
	}
}
