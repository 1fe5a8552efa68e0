/*
 * Abstract TaskSet subclass that adds no members or configuration of its own.
 */
namespace LordaLin.Imms.Data.Entities
{
    public abstract class FormTaskSet : TaskSet
    {
    } 
}
