/*
 * Abstract ImmsTaskSetTemplate subclass that adds a Disabled flag, which satisfies the
 * ICanBeDisabled interface.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{
    public abstract class FormTaskSetTemplate : ImmsTaskSetTemplate, ICanBeDisabled
    {
        public bool Disabled
        {
            get => field;
            set => SetProperty(ref field, value);
        }
    }
}       
