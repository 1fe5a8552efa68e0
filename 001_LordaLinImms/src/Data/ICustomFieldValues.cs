/*
 * Two ways an entity hands out its custom field values as IEavValue items: all of them as a
 * collection, or the searchable ones as a sequence.
 */
using System.Collections.Generic;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data
{
    public interface ICustomFieldValues
    {
        ICollection<IEavValue> GetCustomFieldValues();
    } // ICustomFieldValues

    public interface ISearchableCustomFieldValues
    {
        IEnumerable<IEavValue> GetSearchableCustomFieldValues();
    } // ISearchableCustomFieldValues
} // LordaLin.Imms.Data
