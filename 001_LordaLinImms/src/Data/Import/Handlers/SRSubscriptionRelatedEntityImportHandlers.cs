/*
 * Writes subscription-related records into SQLite tables during an import, with one handler per
 * table. Each handler builds an insert and an update command, gives both the same five positional
 * parameters through its own CreateCommandParameters, and fills them per model in BindParameters.
 * Because of this, the parameter order, the @0 to @4 placeholders and the column lists must stay
 * aligned. The five SyncIdImportHandler subclasses store the caller's local id in Id and the DTO's
 * own Id in SyncId, and resolve two references through BindForeignKey. The mobile handler instead
 * keys rows by an (SR, Person) pair, gathers pairs from people nested under an SR or from explicit
 * association objects, and wraps each pair in a private model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using Newtonsoft.Json;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Stores SRSubscriptionInvoiceState_DTO objects. The table name handed to the base comes from
    /// nameof, while the SQL below spells the table name as a literal, so renaming the type would
    /// change one and not the other.
    /// </summary>
    internal sealed class SRSubscriptionInvoiceStateImportHandler
        : SyncIdImportHandler
    {
        /// <summary>
        /// The array tells the base which DTO types this handler is registered for; only its own
        /// DTO type is listed here.
        /// </summary>
        internal SRSubscriptionInvoiceStateImportHandler()
            : base(nameof(SRSubscriptionInvoiceState), new[]
            {
                typeof(SRSubscriptionInvoiceState_DTO)
            })
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // In SQLite, INSERT OR REPLACE deletes any existing row that conflicts on a unique key
            // before inserting, so importing the same Id twice overwrites the row rather than
            // failing.
            cmd.CommandText = "INSERT OR REPLACE INTO SRSubscriptionInvoiceState (\"Id\", \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"StateId\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The EXISTS clause turns the update into a no-op when nothing changed, because the
            // stored tuple EXCEPT the new one is empty when they match. For example, stored (7, 1,
            // 3, 4) against parameters (7, 1, 3, 4) leaves no row and nothing is written, while a
            // new StateId of 5 leaves one row and the update runs. EXCEPT treats two NULLs as
            // equal, so a NULL StateId on both sides still counts as unchanged, which a plain =
            // comparison would not.
            cmd.CommandText = "UPDATE OR REPLACE SRSubscriptionInvoiceState SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"SubscriptionId\" = @3, \"StateId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"StateId\" EXCEPT SELECT @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter param;

            param = cmd.CreateParameter();
            param.ParameterName = "@0";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = false;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@1";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@2";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int32;
            param.IsNullable = false;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@3";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@4";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);
        }

        /// <summary>
        /// Fills the parameters by position. id is the local row key supplied by the caller, while
        /// the DTO's own Id goes into SyncId. A model of any other type leaves the parameters
        /// untouched by this call.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is SRSubscriptionInvoiceState_DTO typedModel)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], typedModel.Id);
                BindSyncStatus(cmd.Parameters[2], typedModel);
                // Each foreign key call gets the column name, the referenced table named by its
                // type in the same way handlers name their own tables, the referenced DTO, and the
                // model and id sets.
                BindForeignKey(cmd.Parameters[3], "SubscriptionId", nameof(SRSubscription), typedModel.Subscription, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], "StateId", nameof(EntityState), typedModel.State, modelSet, idSet);
            }
        }
    }
    /// <summary>
    /// Same layout as the invoice state handler, except the second reference is ReasonId, bound
    /// against the StateReason table.
    /// </summary>
    internal sealed class SRSubscriptionInvoiceStateReasonImportHandler
        : SyncIdImportHandler
    {
        internal SRSubscriptionInvoiceStateReasonImportHandler()
            : base(nameof(SRSubscriptionInvoiceStateReason), new[]
            {
                typeof(SRSubscriptionInvoiceStateReason_DTO)
            })
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // Column order here is the order of @0 to @4, which CreateCommandParameters and
            // BindParameters also rely on; inserting a column in the middle shifts every later
            // index.
            cmd.CommandText = "INSERT OR REPLACE INTO SRSubscriptionInvoiceStateReason (\"Id\", \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"ReasonId\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // Writes only when one of the four non-key columns differs, comparing through EXCEPT
            // so that NULLs count as equal.
            cmd.CommandText = "UPDATE OR REPLACE SRSubscriptionInvoiceStateReason SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"SubscriptionId\" = @3, \"ReasonId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"ReasonId\" EXCEPT SELECT @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Each handler keeps its own copy of this layout, so a type change here affects only this
        /// table's commands.
        /// </summary>
        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter param;

            param = cmd.CreateParameter();
            param.ParameterName = "@0";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = false;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@1";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@2";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int32;
            param.IsNullable = false;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@3";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@4";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Only SRSubscriptionInvoiceStateReason_DTO models are bound; SyncId again receives
            // the DTO's Id.
            if (model is SRSubscriptionInvoiceStateReason_DTO typedModel)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], typedModel.Id);
                BindSyncStatus(cmd.Parameters[2], typedModel);
                BindForeignKey(cmd.Parameters[3], "SubscriptionId", nameof(SRSubscription), typedModel.Subscription, modelSet, idSet);
                // ReasonId resolves typedModel.Reason against the StateReason table; its parameter
                // is declared nullable.
                BindForeignKey(cmd.Parameters[4], "ReasonId", nameof(StateReason), typedModel.Reason, modelSet, idSet);
            }
        }
    }
    /// <summary>
    /// Links a subscription to a Location and has the same shape as the other SyncId handlers,
    /// apart from the LocationId column.
    /// </summary>
    internal sealed class SRSubscriptionLocationImportHandler
        : SyncIdImportHandler
    {
        internal SRSubscriptionLocationImportHandler()
            : base(nameof(SRSubscriptionLocation), new[]
            {
                typeof(SRSubscriptionLocation_DTO)
            })
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            cmd.CommandText = "INSERT OR REPLACE INTO SRSubscriptionLocation (\"Id\", \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"LocationId\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // As with the other update commands, an unchanged row is skipped because the EXCEPT
            // subquery yields nothing.
            cmd.CommandText = "UPDATE OR REPLACE SRSubscriptionLocation SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"SubscriptionId\" = @3, \"LocationId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"LocationId\" EXCEPT SELECT @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter param;

            param = cmd.CreateParameter();
            param.ParameterName = "@0";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = false;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@1";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@2";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int32;
            param.IsNullable = false;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@3";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@4";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is SRSubscriptionLocation_DTO typedModel)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], typedModel.Id);
                BindSyncStatus(cmd.Parameters[2], typedModel);
                BindForeignKey(cmd.Parameters[3], "SubscriptionId", nameof(SRSubscription), typedModel.Subscription, modelSet, idSet);
                // LocationId sits at index 4, matching the fifth column in both SQL strings, and
                // is resolved against the table named Location.
                BindForeignKey(cmd.Parameters[4], "LocationId", nameof(Location), typedModel.Location, modelSet, idSet);
            }
        }
    }
    /// <summary>
    /// Stores the link between an SR and a Person under a composite key rather than a sync id. A
    /// row is identified by the pair of SR and Person ids, and each pair is carried by
    /// SRSubscriptionMobileImportModel instead of a DTO of this table's own type.
    /// </summary>
    internal sealed class SRSubscriptionMobileImportHandler
	    : CompositeKeyImportHandler
    {
        /// <summary>
        /// These names appear in the lookup columns, the LoadIdMap query and the foreign key
        /// bindings, and they must match the literal column names in the insert and update SQL.
        /// </summary>
        private const string SrIdColumn = "SrId";
        private const string PersonIdColumn = "PersonId";
		
        /// <summary>
        /// Lists the key columns with their database types in the same order as the items of the
        /// key tuples, SrId then PersonId. A new array is built on every read.
        /// </summary>
        protected override IReadOnlyList<(string Column, DbType DbType)> TargetedLookupColumns
        {
            get
            {
                return new[]
                {
                    (SrIdColumn, DbType.Int64),
                    (PersonIdColumn, DbType.Int64)
                };
            }
        }

        /// <summary>
        /// Registers Person_DTO and SRSubscriptionMobile_XDTO because pairs come from either shape;
        /// TryAdd decides which objects actually produce a row.
        /// </summary>
        internal SRSubscriptionMobileImportHandler()
            : base(nameof(SRSubscriptionMobile), new[]
            {
                typeof(Person_DTO),
			    typeof(SRSubscriptionMobile_XDTO)
            })
        {
        }

		/// <summary>
		/// Adds a pair to this table's composite key map and returns true, or returns false when
		/// the value does not describe an SR–Person link.
		/// </summary>
		public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
        {
			// First source: a Person_DTO whose parent in the data path is an SR_MDTO and which
			// sits under its PersonNotificationSubscribers property. For an SR with Id 12 listing
			// a person with Id 40, the key is (12, 40). Calling Equals on the literal means a null
			// property name gives false instead of throwing, and a missing parent fails the
			// pattern.
			if (value is Person_DTO person && path.Parent?.Value is SR_MDTO sr && "PersonNotificationSubscribers".Equals(path.Property))
			{
				modelSet.CompositeKeyMap(TableName)
					.Add(
						Tuple.Create(sr.Id, person.Id),
						new SRSubscriptionMobileImportModel(sr, person)
				);
                return true;
			}
			else if (value is SRSubscriptionMobile_XDTO association && association.Sr is not null && association.Person is not null)
			{
				// Second source: an explicit association object, used only when both ends are
				// present. An XDTO with a null Sr or Person falls through to false.
				modelSet.CompositeKeyMap(TableName)
					.Add(
						Tuple.Create(association.Sr.Id, association.Person.Id),
						new SRSubscriptionMobileImportModel(association.Sr, association.Person));
                return true;
			}
            // Any other value, including a Person_DTO found elsewhere in the tree, is not claimed
            // by this handler.
            return false;
        }

		/// <summary>
		/// Reads the existing rows and keys each row's Id by the tuple of its SrId and PersonId.
		/// The tuple is built in the same item order as TargetedLookupColumns and the keys added in
		/// TryAdd.
		/// </summary>
		public override async Task<IDataTableIdMap> LoadIdMap(IDataTableIdGenerator idGenerator, Func<DbCommand> dbCommandFactory, CancellationToken ct = default)
		{
			// The table name and IdColumn come from the base, and the two key columns come from
			// the constants above.
			var sql = $"SELECT {IdColumn}, {SrIdColumn}, {PersonIdColumn} FROM {TableName}";
			return await LoadIdMap<ITuple>(
				sql,
				reader => Tuple.Create(reader.GetInt64(SrIdColumn), reader.GetInt64(PersonIdColumn)),
				idGenerator,
				dbCommandFactory,
				ct);
		}

		/// <summary>
		/// Converts a pair to local ids, with SR as the first item's table and Person as the
		/// second. This order must match the tuples built in TryAdd and LoadIdMap.
		/// </summary>
		protected override ITuple ToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
		{
			return ToLocalKey(nameof(SR), nameof(Person), key, idSet);
		}

		/// <summary>
		/// Try form of ToLocalKey with the same SR-then-Person order; the outcome comes from the
		/// base helper.
		/// </summary>
		protected override bool TryToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet, out ITuple localKey)
		{
			return TryToLocalKey(nameof(SR), nameof(Person), key, idSet, out localKey);
		}

		protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // Same five-column layout as the other tables, with SrId and PersonId as the two
            // references.
            cmd.CommandText = "INSERT OR REPLACE INTO SRSubscriptionMobile (\"Id\", \"SyncId\", \"SyncStatus\", \"SrId\", \"PersonId\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // Skipped when the stored row already equals the new values, using the same EXCEPT
            // test.
            cmd.CommandText = "UPDATE OR REPLACE SRSubscriptionMobile SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"SrId\" = @3, \"PersonId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"SrId\", \"PersonId\" EXCEPT SELECT @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Unlike the other handlers, both foreign key parameters are declared non-nullable, since
        /// a row here exists only for a complete SR–Person pair.
        /// </summary>
        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter param;

            param = cmd.CreateParameter();
            param.ParameterName = "@0";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = false;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@1";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@2";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int32;
            param.IsNullable = false;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@3";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = false;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@4";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = false;
            cmd.Parameters.Add(param);
        }

        /// <summary>
        /// Binds a wrapped pair. The table keeps no sync id, so SyncId is always NULL and
        /// SyncStatus is always Synchronized, regardless of the source objects.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is SRSubscriptionMobileImportModel typedModel)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], (long?)null);
                BindSyncStatus(cmd.Parameters[2], DataSyncStatus.Synchronized);
                // SrId and PersonId are resolved from the wrapped DTOs against the SR and Person
                // tables.
                BindForeignKey(cmd.Parameters[3], SrIdColumn, nameof(SR), typedModel.Sr, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], PersonIdColumn, nameof(Person), typedModel.Person, modelSet, idSet);
            }
        }

		/// <summary>
		/// Wraps one SR–Person pair so it can pass through the base as a single model. Its identity
		/// members forward to the Person, so reading or setting Id, ClassCode or ReferenceOnly
		/// reads or changes the Person DTO itself.
		/// </summary>
		private sealed class SRSubscriptionMobileImportModel
			: IModelId
		{
            public SRSubscriptionMobileImportModel(SR_DTO sr, Person_DTO person)
            {
                // A null end throws ArgumentNullException, so every wrapped pair has both sides;
                // TryAdd checks the association case before constructing.
                Sr = sr ?? throw new ArgumentNullException(nameof(sr));
                Person = person ?? throw new ArgumentNullException(nameof(person));
            }

			/// <summary>
			/// Newtonsoft.Json skips Sr when serializing this model, so serialized output carries
			/// only the Person and the forwarded members.
			/// </summary>
			[JsonIgnore]
            public SR_DTO Sr { get; }

            public Person_DTO Person { get; }

            public string ClassCode
            {
                get { return Person.ClassCode; }
                set { Person.ClassCode = value; }
            }

            /// <summary>
            /// Setting Id here writes straight into Person.Id, so the change also applies to that
            /// Person object wherever else it is referenced.
            /// </summary>
            public long Id
            {
                get { return Person.Id; }
                set { Person.Id = value; }
            }

            public bool ReferenceOnly
            {
                get { return Person.ReferenceOnly; }
                set { Person.ReferenceOnly = value; }
            }
        }
    }
    /// <summary>
    /// Links a subscription to a BenchmarkTimeMetric through MetricId; otherwise it matches the
    /// other SyncId handlers.
    /// </summary>
    internal sealed class SRSubscriptionPastDueMetricImportHandler
        : SyncIdImportHandler
    {
        internal SRSubscriptionPastDueMetricImportHandler()
            : base(nameof(SRSubscriptionPastDueMetric), new[]
            {
                typeof(SRSubscriptionPastDueMetric_DTO)
            })
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            cmd.CommandText = "INSERT OR REPLACE INTO SRSubscriptionPastDueMetric (\"Id\", \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"MetricId\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            cmd.CommandText = "UPDATE OR REPLACE SRSubscriptionPastDueMetric SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"SubscriptionId\" = @3, \"MetricId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"MetricId\" EXCEPT SELECT @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter param;

            param = cmd.CreateParameter();
            param.ParameterName = "@0";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = false;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@1";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@2";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int32;
            param.IsNullable = false;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@3";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@4";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // SyncStatus is taken from the DTO itself here, unlike the mobile table, where it is
            // fixed.
            if (model is SRSubscriptionPastDueMetric_DTO typedModel)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], typedModel.Id);
                BindSyncStatus(cmd.Parameters[2], typedModel);
                BindForeignKey(cmd.Parameters[3], "SubscriptionId", nameof(SRSubscription), typedModel.Subscription, modelSet, idSet);
                // MetricId resolves typedModel.Metric against the BenchmarkTimeMetric table.
                BindForeignKey(cmd.Parameters[4], "MetricId", nameof(BenchmarkTimeMetric), typedModel.Metric, modelSet, idSet);
            }
        }
    }
    /// <summary>
    /// Links a subscription to a Person through its own DTO with a sync id. The mobile table, by
    /// contrast, is built from person lists and association objects and has no sync id.
    /// </summary>
    internal sealed class SRSubscriptionPersonImportHandler
        : SyncIdImportHandler
    {
        internal SRSubscriptionPersonImportHandler()
            : base(nameof(SRSubscriptionPerson), new[]
            {
                typeof(SRSubscriptionPerson_DTO)
            })
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            cmd.CommandText = "INSERT OR REPLACE INTO SRSubscriptionPerson (\"Id\", \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"PersonId\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            cmd.CommandText = "UPDATE OR REPLACE SRSubscriptionPerson SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"SubscriptionId\" = @3, \"PersonId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"PersonId\" EXCEPT SELECT @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter param;

            param = cmd.CreateParameter();
            param.ParameterName = "@0";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = false;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@1";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@2";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int32;
            param.IsNullable = false;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@3";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);

            param = cmd.CreateParameter();
            param.ParameterName = "@4";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = true;
            cmd.Parameters.Add(param);
        }

        /// <summary>
        /// Binding mirrors the other SyncId handlers: the local id goes into Id, the DTO Id into
        /// SyncId, then the DTO's status, then the two references.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is SRSubscriptionPerson_DTO typedModel)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], typedModel.Id);
                BindSyncStatus(cmd.Parameters[2], typedModel);
                BindForeignKey(cmd.Parameters[3], "SubscriptionId", nameof(SRSubscription), typedModel.Subscription, modelSet, idSet);
                // PersonId resolves typedModel.Person against the Person table, the same target
                // the mobile handler uses for its PersonId.
                BindForeignKey(cmd.Parameters[4], "PersonId", nameof(Person), typedModel.Person, modelSet, idSet);
            }
        }
    }
}
