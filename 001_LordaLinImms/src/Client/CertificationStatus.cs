/*
 * Lists the certification states, each with a Description attribute holding its display text, such
 * as "No - Issues" for Issues; without explicit values they number 0 (Certified) through 7
 * (LANTEROUnQualifiedArea).
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel;

namespace LordaLin.Imms.Client
{
    public enum CertificationStatus
    {
        [Description("Yes")] 
        Certified,
        [Description("No - Issues")] 
        Issues,
        [Description("No")] 
        Uncertified,       
        [Description("Pending")]
        Pending,
        [Description("Revoked")]
        Revoked,        
        [Description("Expired")] 
        Expired,       
        [Description("Validating")] 
        LANTEROValidating,       
        [Description("Un Qualified Area")] 
        LANTEROUnQualifiedArea,       
    }
}
