/*
 * Imports the Properties entries of each AuthenticationProvider DTO as separate
 * AuthenticationProviderProperty rows. Each row is identified by its provider and property name
 * rather than by a sync id. TryAdd splits a provider DTO into Property models under the key
 * (provider DTO Id, name) and stores the provider as state for each key. LoadIdMap reads existing
 * rows keyed by (ProviderId, Name), and ToLocalKey turns an incoming key into that same form so
 * the two can be matched. BindParameters later reads the stored provider back to fill the
 * ProviderId foreign key.
 */
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed partial class AuthenticationProviderPropertyImportHandler
    : CompositeKeyImportHandler
{
    private const string ProviderIdColumn = "ProviderId";
    private const string NameColumn = "Name";
    
    /// <summary>
    /// The handler is fed provider DTOs, not property DTOs; each provider yields zero or more rows
    /// here.
    /// </summary>
    internal AuthenticationProviderPropertyImportHandler()
        : base("AuthenticationProviderProperty", 
            typeof(AuthenticationProvider_DTO))
    {
    }

    /// <summary>
    /// Builds the map of existing local Ids from the table, keying each row by a Tuple of its
    /// ProviderId and Name. These are local provider ids, which is why incoming keys go through
    /// ToLocalKey before they are compared.
    /// </summary>
    public override async Task<IDataTableIdMap> LoadIdMap(IDataTableIdGenerator idGenerator, Func<DbCommand> dbCommandFactory, CancellationToken ct = default) {
        return await LoadIdMap<ITuple>(
            $"SELECT {IdColumn}, {ProviderIdColumn}, {NameColumn} FROM {TableName}",
            r => Tuple.Create(r.GetInt64(ProviderIdColumn), r.GetString(NameColumn)),
            idGenerator, dbCommandFactory, ct);
    }

    /// <summary>
    /// Replaces the provider's DTO Id in the key with its local Id from the AuthenticationProvider
    /// id map, so that map must already be loaded. For example, key (42, 'issuer') with provider 42
    /// mapped to local 7 becomes (7, 'issuer'). An unknown provider throws KeyNotFoundException,
    /// and any key that is not a Tuple&lt;long, string&gt; throws NotSupportedException.
    /// </summary>
    protected override ITuple ToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet) 
        => key is Tuple<long, string> {Item1: var miItemId, Item2: var name}
            ? Tuple.Create(
                ((IDataTableIdMap<long>)idSet["AuthenticationProvider"]).TryGetId(miItemId, out var id) 
                    ? id : throw new KeyNotFoundException($"AuthenticationProvider:{miItemId}"),
                name)
            : throw new NotSupportedException($"Key: {key}");

public override bool TryAdd(
        IDataModelMapSet modelSet,
        IClassCode value,
        DataModelPath path
    ) {
        // A provider with null Properties returns false; an empty collection still returns true
        // while adding nothing.
        if (value is AuthenticationProvider_DTO providerDto && providerDto.Properties != null) {
            var compositeMap = modelSet.CompositeKeyMap(TableName);
            foreach (var p in providerDto.Properties
                .Select(it => new Property(providerDto.Id, it.Key, it.Value)))
            {
                // The key uses the provider DTO Id, the same value the provider handler stores as
                // SyncId; ToLocalKey later maps it to a local id.
                var key = Tuple.Create(providerDto.Id, p.Name);
                compositeMap.Add(key, p);
                // The provider DTO is kept as state for this key so that BindParameters can
                // resolve the ProviderId foreign key from it.
                compositeMap.SetState(key, providerDto);
            }
            
            return true;
        }
        return false;
    }
    
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
            var result = dbCommandFactory();
            result.CommandText = "INSERT OR REPLACE INTO AuthenticationProviderProperty (\"Id\", \"SyncId\", \"SyncStatus\", \"ProviderId\", \"Name\", \"Value\") VALUES(@0, @1, @2, @3, @4, @5)";
            CreateCommandParameters(result);
            return result;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
            var result = dbCommandFactory();
            result.CommandText = "UPDATE OR REPLACE AuthenticationProviderProperty SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"ProviderId\" = @3, \"Name\" = @4, \"Value\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"ProviderId\", \"Name\", \"Value\" EXCEPT SELECT @1, @2, @3, @4, @5)";
            CreateCommandParameters(result);
            return result;
        }
        
        private static void CreateCommandParameters(DbCommand cmd) {
            var p0 = cmd.CreateParameter();
            p0.ParameterName = "@0";
            p0.Direction = ParameterDirection.Input;
            p0.DbType = DbType.Int64;
            p0.IsNullable = false;
            cmd.Parameters.Add(p0);
            
            var p1 = cmd.CreateParameter();
            p1.ParameterName = "@1";
            p1.Direction = ParameterDirection.Input;
            p1.DbType = DbType.Int64;
            p1.IsNullable = true;
            cmd.Parameters.Add(p1);
            
            var p2 = cmd.CreateParameter();
            p2.ParameterName = "@2";
            p2.Direction = ParameterDirection.Input;
            p2.DbType = DbType.Int32;
            p2.IsNullable = false;
            cmd.Parameters.Add(p2);
            
            var p3 = cmd.CreateParameter();
            p3.ParameterName = "@3";
            p3.Direction = ParameterDirection.Input;
            p3.DbType = DbType.Int64;
            p3.IsNullable = false;
            cmd.Parameters.Add(p3);
            
            var p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = ParameterDirection.Input;
            p4.IsNullable = false;
            cmd.Parameters.Add(p4);
            
            var p5 = cmd.CreateParameter();
            p5.ParameterName = "@5";
            p5.Direction = ParameterDirection.Input;
            p5.IsNullable = true;
            cmd.Parameters.Add(p5);
        }
        
        protected override void BindParameters(DbCommand cmd,
            long id,
            IClassCode model,
            IDataModelMapSet modelSet,
            IReadOnlyDictionary<string, IDataTableIdMap> idSet
        ) {
            // Property rows have no sync id of their own: SyncId is bound to null, and the status
            // is always Synchronized whatever the provider's status. ProviderId comes from the
            // state stored in TryAdd.
            if (model is Property authenticationProviderProperty) {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], null);
                BindSyncStatus(cmd.Parameters[2], DataSyncStatus.Synchronized);
                BindForeignKey(cmd.Parameters[3], ProviderIdColumn, "AuthenticationProvider", 
                    GetStateOrDefault<AuthenticationProvider_DTO>(modelSet, model), modelSet, idSet);
                BindValue(cmd.Parameters[4], "Name", typeof(string), authenticationProviderProperty.Name);
                BindValue(cmd.Parameters[5], "Value", typeof(string), authenticationProviderProperty.Value);
            }
        }
        
        private sealed partial class Property
            : IClassCode
            , IHasId
        {
            /// <summary>
            /// The id argument receives the provider DTO Id, so all properties of one provider
            /// carry the same Id and are told apart by Name.
            /// </summary>
            public Property(long id, string name, string value)
            {
                Id = id;
                Name = name;
                Value = value;
            }

            public string ClassCode { get; set; }
            public long Id { get; set; }
            
            public string Name { get; }
            public string Value { get; }
        }
}
