/*
 * Stores an EAV value as text through a backing field and maps it by passing string? to the
 * generic EavValue configuration.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// EAV value holding a string.
/// </summary>
public abstract class EavString : EavValue<string>
{
    private string? _value;

    /// <summary>
    /// 10 * 1024 * 1024 caps the value at 10,485,760 characters.
    /// </summary>
    [MaxLength( 10 * 1024 * 1024 )]
    public override string? Value
    {
        get => _value;
        set => SetProperty( ref _value, value );
    }

    protected void Configure<TEntity>( EntityTypeBuilder<TEntity> entity ) where TEntity : EavString
    {
        Configure<TEntity, string?>( entity );
    }
} // class: EavString
