using CsvHelper.Configuration;
using LordaLin.Imms.Data;
using LordaLin.Imms.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LordaLin.Imms.Models;

/// <summary>
///     Provides standard properties 
///     for exportable item models
///     <remarks>
///         REMEMBER: Any changes to the class must be also applied to
///         <see cref="ExportableItemModel" /> and
///         <see cref="Xamarin.ExportableItemModel" />
///         if applicable.
///     </remarks>
/// </summary>
public abstract class BaseExportableItemModel
{
    /// <summary>
    /// Gets or sets all custom fields associated with this item.
    /// </summary>
    public ICollection<IEavValue> CustomFields { get; protected set; }

    /// <summary>
    /// Gets the class map derived from <see cref="BaseExportableItemModel"/>.
    /// </summary>
    /// <returns>Type</returns>
    public abstract Type ClassMap();
}
