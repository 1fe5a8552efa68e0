/*
 * Gives entities that own activities a common, settable Activities collection.
 */
using System.Collections.Generic;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data
{
    public interface IHasActivities
    {
        ICollection<Activity> Activities { get; set; }
    } // IHasActivities
} // LordaLin.Imms.Data
