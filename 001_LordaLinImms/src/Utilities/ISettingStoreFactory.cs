/*
 * Declares a factory that returns the ISettingStore for a given Guid.
 */
namespace LordaLin.Imms.Utilities
{
    public interface ISettingStoreFactory
    {
        ISettingStore GetStore(Guid id);
    }
}
