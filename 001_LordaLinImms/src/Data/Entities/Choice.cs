/*
 * Abstract entity base holding a text Value, an optional integer Magnitude and a Uuid capped at 36
 * characters. Unlike the budget entities it defines no Configure, so no unique Uuid index is set
 * here.
 */
using LordaLin.Imms.Client;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities
{
    public abstract class Choice : EntityWithId, IHasUUID
    {
        private int? _magnitude;
        private string? _uuid;
        private string _value;

        public int? Magnitude
        {
            get { return _magnitude; }
            set { SetProperty(ref _magnitude, value); }
        }
        [MaxLength(36)]
        public string? Uuid
        {
            get { return _uuid; }
            set { SetProperty(ref _uuid, value); }
        }
        public string Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }
    }
}
