/*
 * Owned settings value with an enabled flag and an expiration period counted in months, mapped as
 * part of its owner.
 */
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities
{
    [Owned]
    public class RulesOfBehaviorSetting : DataComponent
    {
        private int _expirationInMonths;
        private bool _enabled;

        public int ExpirationInMonths { get => _expirationInMonths; set => SetProperty(ref _expirationInMonths, value); }
        public bool Enabled { get => _enabled; set => SetProperty(ref _enabled, value); }
    }
}
