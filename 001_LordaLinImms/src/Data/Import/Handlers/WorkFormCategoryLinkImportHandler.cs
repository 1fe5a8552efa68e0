/*
 * Imports the links between work forms and their categories into the WorkFormCategoryLink table.
 * TryAdd picks out categories found under a form's Categories property and files each pair in the
 * composite-key map under a (form id, category id) tuple. LoadIdMap reads existing rows under the
 * same two-column key, so incoming links can be matched to stored rows. The insert and update
 * commands share one positional parameter layout, which BindParameters fills by index, resolving
 * both ends through the WorkForm and WorkFormCategory id maps. Every place that builds or
 * translates a key keeps the order form first, category second.
 */
using LordaLin.Imms.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WorkFormCategoryLinkImportHandler : CompositeKeyImportHandler
{
    private const string FormIdColumn = "FormId";
    private const string CategoryIdColumn = "CategoryId";

    /// <summary>
    /// Pairs a category with the form it was found under, so both foreign keys can be bound for one
    /// row. ClassCode, Id, ReferenceOnly and LastModified are read from and written to the wrapped
    /// category, so setting Id on this wrapper also changes the category's Id.
    /// </summary>
    private sealed class WorkFormCategoryLinkImportModel(WorkForm_DTO form, WorkFormCategory_DTO category)
        : IModelId, IClassCode, IHasId, IHasLastModified
    {
        /// <summary>
        /// Newtonsoft.Json leaves Form out when the wrapper is serialized; the category and the
        /// delegated properties are still written.
        /// </summary>
        [JsonIgnore]
        public WorkForm_DTO Form { get; } = form ?? throw new ArgumentNullException(nameof(form));
        public WorkFormCategory_DTO Category { get; } = category ?? throw new ArgumentNullException(nameof(category));

        public string? ClassCode { get => Category.ClassCode; set => Category.ClassCode = value; }
        public long Id { get => Category.Id; set => Category.Id = value; }
        public bool ReferenceOnly { get => Category.ReferenceOnly; set => Category.ReferenceOnly = value; }
        public DateTime? LastModified { get => Category.LastModified; set => Category.LastModified = value; }
    }

    /// <summary>
    /// The lookup columns follow the key tuple order, form then category, and both are 64-bit
    /// integers.
    /// </summary>
    protected override IReadOnlyList<(string Column, DbType DbType)> TargetedLookupColumns =>
    [
        (FormIdColumn, DbType.Int64),
        (CategoryIdColumn, DbType.Int64)
    ];

    /// <summary>
    /// Registers the link table for WorkFormCategory_DTO values, and TryAdd narrows these further
    /// by their place in the model path.
    /// </summary>
    internal WorkFormCategoryLinkImportHandler() : base(
        tableName: "WorkFormCategoryLink",
        [typeof(WorkFormCategory_DTO)])
    { }

    public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
    {
        // A category counts as a link only when its path parent is a work form and its property is
        // Categories; in every other case TryAdd returns false. Example: form 7 with categories 3
        // and 5 gives the keys (7, 3) and (7, 5).
        if (value is WorkFormCategory_DTO category && path.Parent?.Value is WorkForm_DTO form &&
            nameof(WorkForm_DTO.Categories).Equals(path.Property))
        {
            modelSet.CompositeKeyMap(TableName)
                .Add(Tuple.Create(form.Id, category.Id), new WorkFormCategoryLinkImportModel(form, category));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds the map of stored links, keyed by the (FormId, CategoryId) pair read from each row,
    /// with the Id column selected alongside it.
    /// </summary>
    public override async Task<IDataTableIdMap> LoadIdMap(IDataTableIdGenerator idGenerator,
        Func<DbCommand> dbCommandFactory, CancellationToken ct = default)
    {
        return await LoadIdMap<ITuple>(
            $"SELECT {IdColumn}, " +
                   $"{FormIdColumn}, " +
                   $"{CategoryIdColumn} " +
            $"FROM {TableName}",
            r => Tuple.Create(r.GetInt64(FormIdColumn),
                  r.GetInt64(CategoryIdColumn)),
            idGenerator, dbCommandFactory, ct);
    }

    /// <summary>
    /// The first tuple part is translated through the WorkForm map and the second through the
    /// WorkFormCategory map, matching the order used in TryAdd.
    /// </summary>
    protected override ITuple ToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        => ToLocalKey("WorkForm", "WorkFormCategory", key, idSet);

    /// <summary>
    /// Uses the same table order as ToLocalKey, and the return value reports whether a local key
    /// was produced.
    /// </summary>
    protected override bool TryToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet,
        out ITuple localKey)
        => TryToLocalKey("WorkForm", "WorkFormCategory", key, idSet, out localKey);

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // In SQLite, INSERT OR REPLACE replaces a row that conflicts on a unique or primary key
        // instead of failing.
        cmd.CommandText = """
            INSERT OR REPLACE INTO WorkFormCategoryLink ("Id", "SyncId", "SyncStatus", "FormId", "CategoryId") VALUES(@0, @1, @2, @3, @4)
            """;

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The row changes only when some stored column differs from the new values, because the
        // EXCEPT subquery is empty on an exact match. EXCEPT treats two NULLs as equal. Example:
        // stored (null, s, 7, 3) against new (null, s, 7, 3) updates nothing.
        cmd.CommandText = """
            UPDATE OR REPLACE WorkFormCategoryLink SET "SyncId" = @1, "SyncStatus" = @2, "FormId" = @3, "CategoryId" = @4 WHERE Id = @0 AND EXISTS (SELECT "SyncId", "SyncStatus", "FormId", "CategoryId" EXCEPT SELECT @1, @2, @3, @4)
            """;

        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        var param = cmd.CreateParameter();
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

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model,
        IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // A model of any other type leaves the parameters unchanged.
        if (model is WorkFormCategoryLinkImportModel)
        {
            BindId(cmd.Parameters[0], id);
            // A link row has no sync id of its own, so SyncId is bound as null and the status is
            // always Synchronized.
            BindSyncId(cmd.Parameters[1], null);
            BindSyncStatus(cmd.Parameters[2], DataSyncStatus.Synchronized);
            // Both foreign keys are resolved from the wrapped DTOs through the model set and the
            // id maps.
            BindForeignKey(cmd.Parameters[3], FormIdColumn, "WorkForm", ((WorkFormCategoryLinkImportModel)model).Form, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], CategoryIdColumn, "WorkFormCategory", ((WorkFormCategoryLinkImportModel)model).Category, modelSet, idSet);
        }
    }
}
