/*
 * Base for import handlers whose rows are identified by a DataModelKey made of the model's Id plus
 * a key that the subclass supplies through GetKey. TryAdd registers matching models in the model
 * set's custom key map for TableName, and the state methods look entries up there. GenerateNewIds
 * and ToLocalId resolve keys against the IDataTableIdMap<DataModelKey> stored in idSet under
 * TableName.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import;

internal abstract class CustomKeyImportHandler : DataModelImportHandler
{
    protected CustomKeyImportHandler(string tableName, params IReadOnlyCollection<Type> inputTypes) : base(tableName, inputTypes) { }

    public override int Order => 0;

    protected abstract object GetKey(IModelId value);

    protected DataModelKey GetDataModelKey(IModelId value) => new(value.Id, GetKey(value));

    public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
    {
        // The exact runtime type must be listed in InputTypes, so a derived type that is not
        // listed is rejected.
        if (value is not IModelId model || !InputTypes.Contains(value.GetType()))
        {
            return false;
        }

        // GetKey is passed to CustomKeyMap only here; the other calls look the map up by TableName
        // alone.
        modelSet.CustomKeyMap(TableName, GetKey).Add(GetDataModelKey(model), model);
        return true;
    }

    protected override void SetState(IDataModelMapSet modelSet, IClassCode value, object? state)
    {
        if (modelSet.CustomKeyMap(TableName).TryGetKey((IModelId)value, out var key))
        {
            modelSet.CustomKeyMap(TableName).SetState(key, state);
            return;
        }

        // Setting state for a model that was never added through TryAdd throws instead of adding
        // it.
        throw new KeyNotFoundException();
    }

    protected override bool TryGetState(IDataModelMapSet modelSet, IClassCode value, out object? state)
    {
        if (modelSet.CustomKeyMap(TableName).TryGetKey((IModelId)value, out var key))
        {
            return modelSet.CustomKeyMap(TableName).TryGetState(key, out state);
        }

        state = null;
        return false;
    }

    public override void GenerateNewIds(IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet,
        CancellationToken ct = default)
    {
        // The cast throws InvalidCastException unless the map loaded for TableName is keyed by
        // DataModelKey.
        var idMap = (IDataTableIdMap<DataModelKey>)idSet[TableName];

        foreach (var syncId in modelSet.CustomKeyMap(TableName).Keys)
        {
            ct.ThrowIfCancellationRequested();
            idMap.GetOrAdd(syncId);
        }
    }

    public override long ToLocalId(IClassCode value, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // The key is rebuilt from the value rather than looked up in the model set, so it must
        // equal the key computed when TryAdd ran.
        var key = GetDataModelKey((IModelId)value);
        if (!((IDataTableIdMap<DataModelKey>)idSet[TableName]).TryGetId(key, out var id))
        {
            throw new KeyNotFoundException($"{value.GetType().Name}:[{key}]");
        }

        return id;
    }
}
