/*
 * Flag sets for an implicit-use attribute that describe code used without visible references. A
 * Default member may refer to a member declared after it, so in ImplicitUseTargetFlags Default
 * equals Itself, one, and in ImplicitUseKindFlags Default is 1|2|4, which is seven.
 */
using System;

namespace LordaLin.Imms.Renderers.TweenSupport.Betwixt.Properties
{
    [Flags]
    internal enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
    
    [Flags]
    internal enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8,
    }
}
