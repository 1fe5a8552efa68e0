using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Mappers;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace LordaLin.Imms.Data
{
    public sealed partial class DataMapper : Mapper
    {
#if DATA_MAPPER_FIELDS_COPY // one-of-several copy: DataMapper.cs declares these three, with the initializer nothing else sets
        /// <summary>
        /// Keyed by exact input/output type pair; registering the same pair again replaces the
        /// earlier mapping.
        /// </summary>
        private readonly IDictionary<TypePair, Func<object, MappingContext, object>> compositeKeyMappings;

        /// <summary>
        /// Identity map from key (composite key or unique key) to the output object already
        /// produced, so repeated inputs resolve to one instance.
        /// </summary>
        public IDictionary<object, object> ObjectMap { get; }

        /// <summary>
        /// Called only when no mapped object exists for a key and the output type is a DataEntity;
        /// a null loader means no database lookup.
        /// </summary>
        public Func<DataMapper, TypePair, object, DataEntity> EntityLoader { get; set; }
#endif

        public DataMapper AddCompositeKeyMapping<TInput,
            [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TOutput>(
            Func<TInput, MappingContext, object> mapping)
        {
            return AddCompositeKeyMapping(typeof(TInput), typeof(TOutput),
                (i, ctx) => mapping((TInput)i, ctx));
        }

        public DataMapper AddCompositeKeyMapping(Type inputType,
            [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType,
            Func<object, MappingContext, object> mapping)
        {
            if (inputType == null) throw new ArgumentNullException(nameof(inputType));
            if (outputType == null) throw new ArgumentNullException(nameof(outputType));
            if (mapping == null) throw new ArgumentNullException(nameof(mapping));

            var typePair = TypePair.Create(inputType, outputType);
            compositeKeyMappings[typePair] = mapping;
            return this;
        }

        private object GetCompositeKey(object input,
            [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType)
        {
            // An input that carries its own composite key wins over any registered mapping.
            if (input is IHasCompositeKey hasCompositeKey)
                return hasCompositeKey.CompositeKey;

            // Registered mappings are consulted only when the output type itself has a composite
            // key.
            if (!typeof(IHasCompositeKey).IsAssignableFrom(outputType))
                return null;

            var types = TypePair.Create(input.GetType(), outputType);
            if (compositeKeyMappings.TryGetValue(types, out var mapping))
                return mapping(input, Context.Append(types, types, input, null));

            // Fallback for subclasses: the first registered pair whose input accepts this object
            // and whose output is a base of the requested type, in dictionary order.
            types = compositeKeyMappings.Keys.FirstOrDefault(it =>
                it.InputType.IsInstanceOfType(input) && it.OutputType.IsAssignableFrom(outputType));
            if (types != default && compositeKeyMappings.TryGetValue(types, out mapping))
                return mapping(input, Context.Append(types, types, input, null));

            return null;
        }

        protected override object Map(object input, object output, TypePair types)
        {
            return ProcessOutput(input, base.Map(input, output, types));
        }
        
        protected override object ExecuteMapping(Func<object, object, IMapper, object> mapping, object input, object output)
        {
            // Nested DataEntity inputs (those with a parent context) map straight to a model
            // through DataEntityMapper instead of the registered mapping.
            if (RefOnlyDtoMappingEnabled)
                switch (input)
                {
                    case DataEntity inputEntity when output is IModelId outputModel && Context?.Parent != null:
                        return DataEntityMapper.Map(inputEntity, (IClassCode)outputModel, this);
                }

            return base.ExecuteMapping(mapping, input, output);
        }

        protected override TypePair ResolveTypes(object input, object output, TypePair types)
        {
            var baseTypes = base.ResolveTypes(input, output, types);
            if (baseTypes != default)
                return baseTypes;

            // A reference-only input with no registered pair borrows the first pair for its input
            // type whose output is assignable from the requested output.
            if (IsRef(input) && types.OutputType != null)
            {
                var refTypes = GetAllTypes(types.InputType)
                    .FirstOrDefault(it => it.OutputType.IsAssignableFrom(types.OutputType));
                if (refTypes != default)
                    return refTypes;
            }

            return default;
        }

        protected override object GetOutput(object input,
            [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType)
        {
            var output = base.GetOutput(input, outputType);
            if (output != null)
                return output;

            // Lookup order is existing mapped object, then loader; the type check stops a cached
            // object of another type being reused for the same key.
            var key = GetCompositeKey(input, outputType) ?? UniqueKey.Of(input);
            if (key != null && ObjectMap.TryGetValue(key, out output) && outputType.IsInstanceOfType(output))
                return output;

            if (key != null && typeof(DataEntity).IsAssignableFrom(outputType))
            {
                output = EntityLoader?.Invoke(this, TypePair.Create(input.GetType(), outputType), key);
                if (output != null)
                {
                    // Cache the loaded entity so later inputs with the same key get this instance.
                    ObjectMap[key] = output;
                    return output;
                }
            }

            return null;
        }

        protected override bool IsRef(object input)
        {
            return input is IModelId { ReferenceOnly: true } ||
                   input is DataEntity dataEntity && dataEntity.SyncStatus.HasFlag(DataSyncStatus.IsReference) ||
                   base.IsRef(input);
        }

        protected override object NewOutput(object input,
            [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType)
        {
            var output = base.NewOutput(input, outputType);

            // The key is recorded before status flags are set, so mapping a cyclic graph finds
            // this output instead of creating another.
            var key = GetCompositeKey(input, outputType) ?? UniqueKey.Of(input);
            if (key != null)
                ObjectMap[key] = output;

            switch (output)
            {
                case DataEntity outputDataEntity:
                    // Synchronized is set only when a key was found; IsReference is added on top for
                    // reference-only inputs.
                    outputDataEntity.SyncStatus = key != null ? DataSyncStatus.Synchronized : 0;
                    if (IsRef(input))
                        outputDataEntity.SyncStatus |= DataSyncStatus.IsReference;
                    break;
                case IModelId outputModelId:
                    outputModelId.ReferenceOnly = IsRef(input);
                    break;
            }

            return output;
        }

        [RequiresUnreferencedCode("Uses Activator.CreateInstance with runtime type")]
        private object ProcessOutput(object input, object output)
        {
            switch (output)
            {
                case IModelId outputModelId:
                    // A full input clears the reference flag left by an earlier reference-only
                    // mapping of the same object.
                    if (outputModelId.ReferenceOnly && !IsRef(input))
                        outputModelId.ReferenceOnly = false;
                    // In nested context with ref-only mode, a fresh instance holding only Id
                    // replaces the full model; the full one stays in ObjectMap.
                    if (RefOnlyDtoMappingEnabled && !outputModelId.ReferenceOnly && Context != null)
                    {
                        var refModel = (IModelId)Activator.CreateInstance(output.GetType());
                        refModel.Id = outputModelId.Id;
                        refModel.ReferenceOnly = true;
                        return refModel;
                    }
                    break;
                // Same upgrade for entities: a full input removes IsReference from an entity first
                // created from a reference.
                case DataEntity outputDataEntity when IsRef(outputDataEntity) && !IsRef(input):
                    outputDataEntity.SyncStatus &= ~DataSyncStatus.IsReference;
                    break;
            }

            return output;
        }
    }
}
