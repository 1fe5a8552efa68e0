/*
 * Combines a class code and long id with a reference-only flag.
 */
namespace LordaLin.Imms.Client;

public interface IModelId : IClassCode, IHasId
{
    bool ReferenceOnly { get; set; }
}
