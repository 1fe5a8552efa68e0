/*
 * Carries a shared Context and an Options dictionary; the Map overloads take types either as Type
 * arguments or as generics, and either fill a given output or produce a new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.Data
{
    /// <summary>
    /// Provides methods for mapping between different types.
    /// </summary>
    public interface IMapper
    {
        MappingContext Context { get; }
        IDictionary<string, object> Options { get; }

        /// <summary>
        /// DynamicallyAccessedMembers tells the trimmer to keep every member of the output type,
        /// because mapping reaches them in ways static analysis cannot see.
        /// </summary>
        object Map(object input, object output, Type inputType, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType);

        object Map(object input, Type inputType, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type outputType);

        TOutput Map<TInput, TOutput>(TInput input, TOutput output);

        TOutput Map<TInput, TOutput>(TInput input);

        TOutput Map<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TOutput>(object input);

        void Reset();
    } // IMapper
} // LordaLin.Imms.Data
