using System.Collections;
using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace LordaLin.Imms.Data;

public sealed partial class DataMapper : Mapper
{
    public IDictionary<object, object> ObjectMap { get; }

    /// <summary>
    /// Optional callback for loading an entity on demand.
    /// </summary>
    public Func<DataMapper, TypePair, object, DataEntity> EntityLoader { get; set; }

    private readonly IDictionary<TypePair, Func<object, MappingContext, object>> compositeKeyMappings = new Dictionary<TypePair, Func<object, MappingContext, object>>();

    /// <summary>
    /// Default TRUE. If true, when mapping DTO to Entity, for compy targets,
    /// ignore any Data, and just populate the reference/Id only.
    /// If false, DTO is mapped to entity contents regardless of copy target.
    /// </summary>
    public bool RefOnlyDtoMappingEnabled { get; set; } = true;

    public DataMapper()
    {
        // Fresh per mapper; entries added while mapping keep repeated source objects mapped to a
        // single target.
        ObjectMap = new Dictionary<object, object>();
        InitializeMappings();
    }

    public override void Reset()
    {
        base.Reset();
        // Clears the object map after the base reset so a reused mapper never returns instances
        // recorded during a previous mapping run.
        ObjectMap.Clear();
    }

}
