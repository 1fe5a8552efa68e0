using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Stores the current geolocation reported by a device
    /// </summary>
    [Owned]
    public class CurrentGeolocation : DataComponent
    {
        /// <summary>
        /// Owned type: it is stored in the columns of its owner's table and has no key of its own.
        /// </summary>
        Geolocation geolocation;
        /// <summary>
        /// The geolocation the device is currently at
        /// </summary>
        [Required]
        public Geolocation Geolocation
        {
            get { return geolocation; }
            set { SetProperty(ref geolocation, value); }
        }

        DateTime? reported;
        /// <summary>
        /// The time the geolocation was reported
        /// </summary>
        [Required]
        public DateTime? Reported
        {
            get { return reported; }
            set { SetProperty(ref reported, value); }
        }
    }
}
