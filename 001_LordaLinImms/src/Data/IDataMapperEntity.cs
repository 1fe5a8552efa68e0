/*
 * An entity adds its reference includes to a DataEntity query; a loader fetches one entity by
 * TypePair and id through a DataMapper, and it can be reset.
 */
using System.Linq;

namespace LordaLin.Imms.Data
{
    public interface IDataMapperEntity
    {
        IQueryable<DataEntity> IncludeReferences(IQueryable<DataEntity> q);
    } // IDataMapperEntity

    public interface IDataMapperEntityLoader
    {
        DataEntity Load(DataMapper mapper, TypePair types, object id);

        void Reset();
    } // IDataMapperEntityLoader
} // LordaLin.Imms.Data
