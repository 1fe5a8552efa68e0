/*
 * Stores the choices of an attribute's value range as rows of the ValueRangeAttributeChoice link
 * table. TryAdd collects each choice found under a ValueRange_DTO's Choices property and keys it
 * by the id of the work-form attribute above that value range and by the choice id. ToLocalKey
 * turns this key into local (ValueRangeId, ChoiceId) ids through the "ValueRange" and
 * "AttributeChoice" id maps, the shape LoadIdMap reads from existing rows. BindParameters writes
 * each link with no sync id and a Synchronized status.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data.Import.Handlers
{

    internal sealed class ValueRangeAttributeChoiceImportHandler
        : CompositeKeyImportHandler
    {
        /// <summary>
        /// Column names used in LoadIdMap's query and passed to BindForeignKey.
        /// </summary>
        private const string ValueRangeIdColumn = "ValueRangeId";
        private const string ChoiceIdColumn = "ChoiceId";

        internal ValueRangeAttributeChoiceImportHandler()
            : base("ValueRangeAttributeChoice", typeof(AttributeChoice_DTO))
        {
        }

        /// <summary>
        /// One above the base order; ToLocalKey depends on the "ValueRange" and "AttributeChoice"
        /// id maps.
        /// </summary>
        public override int Order => base.Order + 1;

        #region data model map set processing

        /// <summary>
        /// Accepts an AttributeChoice_DTO only when its parent is a ValueRange_DTO and the property
        /// is Choices; anything else returns false.
        /// </summary>
        public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
        {
            if (value is AttributeChoice_DTO model
                && path.Parent?.Value is ValueRange_DTO valueRange
                && "Choices".Equals(path.Property))
            {
                // The value range's own parent must be a WorkFormAttribute_DTO, because the direct
                // cast throws if it is anything else.
                WorkFormAttribute_DTO parentAttribute = (WorkFormAttribute_DTO)path.Parent.Parent.Value;

                IDataModelMap<ITuple, IClassCode> map = modelSet.CompositeKeyMap(TableName);
                // The value range is identified by a one-element tuple holding the attribute id,
                // the key form that ToLocalKey looks up in the ValueRange id map. Attribute 15 and
                // choice 3 give ((15), 3).
                ITuple key = Tuple.Create<ITuple, long>(Tuple.Create(parentAttribute.Id), model.Id);

                // The wrapper carries the value range with the choice because the key holds only
                // the attribute id, and BindParameters needs the value range model.
                map.Add(key, new ValueRangeAttributeChoiceImportModel(model, valueRange));

                return true;
            }

            return false;
        }

        #endregion

        #region id mapping

        /// <summary>
        /// Existing rows are keyed by their local (ValueRangeId, ChoiceId).
        /// </summary>
        public override async Task<IDataTableIdMap> LoadIdMap(
            IDataTableIdGenerator idGenerator
            , Func<DbCommand> dbCommandFactory
            , CancellationToken ct = default)
            => await LoadIdMap<ITuple>($"SELECT {IdColumn}, {ValueRangeIdColumn}, {ChoiceIdColumn} FROM {TableName}"
                , r => Tuple.Create(r.GetInt64(ValueRangeIdColumn), r.GetInt64(ChoiceIdColumn))
                , idGenerator
                , dbCommandFactory
                , ct);

        /// <summary>
        /// For example, ((15), 3) with ValueRange (15)→4 and AttributeChoice 3→9 yields (4, 9). A
        /// missing entry throws KeyNotFoundException, and any other key shape throws
        /// NotSupportedException.
        /// </summary>
        protected override ITuple ToLocalKey(ITuple key
            , IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (key is not Tuple<ITuple, long> tuple)
            {
                throw new NotSupportedException($"Key: {key}");
            }

            if (!((IDataTableIdMap<ITuple>)idSet["ValueRange"]).TryGetId(tuple.Item1, out long valueRangeId))
            {
                throw new KeyNotFoundException($"ValueRange:{tuple.Item1}");
            }

            if (!((IDataTableIdMap<long>)idSet["AttributeChoice"]).TryGetId(tuple.Item2, out long choiceId))
            {
                throw new KeyNotFoundException($"AttributeChoice:{tuple.Item2}");
            }

            return Tuple.Create(valueRangeId, choiceId);
        }

        #endregion

        #region fixture configuration

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // INSERT OR REPLACE deletes a row that conflicts on a unique constraint before
            // inserting; @0 to @4 follow the column list.
            cmd.CommandText = @"INSERT OR REPLACE INTO ValueRangeAttributeChoice (""Id"", ""SyncId"", ""SyncStatus"", ""ValueRangeId"", ""ChoiceId"") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The update runs only when at least one stored column differs from the new values;
            // EXCEPT treats NULLs as equal.
            cmd.CommandText = @"UPDATE OR REPLACE ValueRangeAttributeChoice SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""ValueRangeId"" = @3, ""ChoiceId"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""ValueRangeId"", ""ChoiceId"" EXCEPT SELECT @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Layout matches BindParameters' indexes: Id, SyncId, SyncStatus, ValueRangeId, ChoiceId.
        /// Only SyncId is nullable.
        /// </summary>
        private static void CreateCommandParameters(DbCommand cmd)
        {
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@0";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int64;
                prm.IsNullable = false;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@1";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int64;
                prm.IsNullable = true;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@2";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int32;
                prm.IsNullable = false;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@3";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int64;
                prm.IsNullable = false;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@4";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int64;
                prm.IsNullable = false;
                cmd.Parameters.Add(prm);
            }
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model
            , IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Other model types leave the parameters unbound; link rows get no sync id and are
            // always marked Synchronized.
            if (model is ValueRangeAttributeChoiceImportModel pm)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], null);
                BindSyncStatus(cmd.Parameters[2], DataSyncStatus.Synchronized);
                // Foreign keys are resolved from the value range and choice models through their
                // tables, not from the import key.
                BindForeignKey(cmd.Parameters[3], ValueRangeIdColumn, "ValueRange", pm.ValueRange, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], ChoiceIdColumn, "AttributeChoice", pm.Choice, modelSet, idSet);
            }
        }
        #endregion

        /// <summary>
        /// Composite-key map entry pairing a choice with its value range. ClassCode, Id and
        /// ReferenceOnly read and write through to the choice, so the wrapper's Id is the choice
        /// id.
        /// </summary>
        private sealed class ValueRangeAttributeChoiceImportModel
            : IModelId
            , IClassCode
            , IHasId
        {
            public ValueRangeAttributeChoiceImportModel(AttributeChoice_DTO choice, ValueRange_DTO valueRange)
            {
                Choice = choice ?? throw new ArgumentNullException(nameof(choice));
                ValueRange = valueRange ?? throw new ArgumentNullException(nameof(valueRange));
            }

            public AttributeChoice_DTO Choice { get; }
            public ValueRange_DTO ValueRange { get; }

            public string ClassCode { get => Choice.ClassCode; set => Choice.ClassCode = value; }
            public long Id { get => Choice.Id; set => Choice.Id = value; }
            public bool ReferenceOnly { get => Choice.ReferenceOnly; set => Choice.ReferenceOnly = value; }
        }
    }
}
