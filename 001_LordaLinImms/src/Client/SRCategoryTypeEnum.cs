/*
 * Defines the trade and work categories, one member per category. Members take no explicit values,
 * so the compiler numbers them from 0 in declaration order: NA is 0, Carpentry 2 and PI2 86. Most
 * members carry a Description attribute with display text, and some also carry an Alt attribute
 * holding a short code string. Neither the texts nor the Alt codes are unique across members, so
 * matching on either can find more than one member.
 */
using System.ComponentModel;

namespace LordaLin.Imms.Client
{
    public enum SRCategoryTypeEnum
    {
        [Description("N/A")] 
        NA,
        /// <summary>
        /// AC and several later members, such as EM, EE, EA, AH, OR, LP and TL, carry no
        /// Description attribute, so they have no display text of their own beyond the member name.
        /// </summary>
        AC,
        /// <summary>
        /// Carpentry (value 2) has both a Description and the Alt code "CW", which differs from its
        /// member name.
        /// </summary>
        [Description("Carpentry (Union)")] 
        [Alt("CW")]
        Carpentry,
        [Description("Carpentry (Non-Union)")]
        CarpentryNonUnion,
        [Description("Electrical")]
        EL,
        EM,
        EE,
        [Description("Electronic Technicians")]
        [Alt("EX")]
        ElectronicTechnicians,
        [Description("Elevator Maintenance and Repair")]
        [Alt("OE")]
        ElevatorMaintenanceAndRepair,       
        [Description("Electrical Non-Union")]
        ElectricalNonUnion,               
        EA,
        AH,
        OR,
        /// <summary>
        /// Laborer (13) and LaborerNonUnion (14) share the Description "Laborer"; only Laborer has
        /// an Alt code, so the display text alone does not tell them apart.
        /// </summary>
        [Description("Laborer")] 
        [Alt("LA")]
        Laborer,
        [Description("Laborer")]
        LaborerNonUnion,
        LP,
        [Description("Locksmith")]
        [Alt("LS")]
        Locksmith,
        [Description("Locksmith Non-Union")]
        LocksmithNonUnion,       
        [Description("Mason Non-Union")]
        [Alt("MA")]
        MasonNonUnion,        
        /// <summary>
        /// BW is named by a code while its Description reads as a full trade name, and unlike the
        /// neighbouring MasonNonUnion it has no Alt attribute.
        /// </summary>
        [Description("Mason Union")]
        BW,        
        [Description("Mechanic (Union)")] 
        [Alt("ME")]
        Mechanic,
        [Description("Mechanic (Non-Union)")]
        MechanicNonUnion,
        /// <summary>
        /// ZDemolition (22) and ZD (23) are distinct values with no attributes at all.
        /// </summary>
        ZDemolition,
        ZD,
        [Description("Floor Covering (Linoleum)")]
        [Alt("FL")]
        FloorCoveringLinoleum,
        [Description("Floor Covering (Linoleum) Non-Union")]
        FloorCoveringLinoleumNonUnion,       
        /// <summary>
        /// OP (26) and OPNonUnion (27) both carry Alt("OP"), so a lookup by that code matches two
        /// members, the first in declaration order being OP.
        /// </summary>
        [Description("Ornamental Plasterer")]
        [Alt("OP")]
        OP,
        [Description("Ornamental Plasterer Non-Union")]
        [Alt("OP")]
        OPNonUnion,
        [Description("Floor Covering (Hardwood) - Parquet")]
        [Alt("PF")]
        PF,
        [Description("Floor Covering (Hardwood) - NonUnion")]
        PFNonUnion,
        [Description("Pipecoverer, Heatfitter, Asbestos Worker")]
        [Alt("HA")]
        HA,
        [Description("Pipecoverer, Heatfitter, Asbestos Worker")]
        HANonUnion,
        [Description("Plumber")]
        [Alt("DO")]
        Plumber,
        [Description("Plumber Non-Union")]
        PlumberNonUnion,        
        [Description("Plasterer / Drywall (Union)")]
        [Alt("PL")]
        Plasterer,
        [Description("Plasterer / Drywall (Non-Union")]
        PlastererNonUnion,        
        AF,
        EC,
        [Description("Prosthetic Technician")]
        [Alt("PT")]
        ProstheticTechnician,
        [Description("Roofer (Union)")]
        [Alt("RO")]
        Roofer,
        [Description("Roofer (Non-Union)")]
        RooferNonUnion,                
        [Description("Sheet Metal Mechanic (Union)")]
        [Alt("SM")]
        SheetMetal,
        [Description("Sheet Metal Mechanic (Non-Union)")]
        SheetMetalNonUnion,
        [Description("Steamfitter/Pipefitter")]
        [Alt("ST")]
        Steamfitter,
        [Description("Steamfitter/Pipefitter Non-Union")]
        SteamfitterNonUnion,        
        [Description("Structural Steel Erector - Non (Union)" )]
        [Alt("SR")]
        StructuralSteelErector,
        [Description("Structural Steel Erector Non-Union" )]
        StructuralSteelErectorNonUnion,
        [Description("Structural Ironworker")]
        [Alt("SA")]
        StructuralIronworker,
        [Description("Structural Ironworker Non-Union")]
        StructuralIronworkerNonUnion,
        /// <summary>
        /// SteelErection (49) and SteelErectionNonUnion (50) share one Description, and only
        /// SteelErection carries Alt("SN").
        /// </summary>
        [Description("Structural Ironworker Welder Non-Union")]
        [Alt("SN")]
        SteelErection,
        [Description("Structural Ironworker Welder Non-Union")]
        SteelErectionNonUnion,        
        [Description("Stripper")]
        [Alt("SS")]
        Stripper,
        [Description("Terrazzo Worker (Union)")]
        [Alt("TE")]
        TerrazzoWorker,
        [Description("Terrazzo Worker (Non-Union)")]
        TerrazzoWorkerNonUnion,        
        [Description("Window Cleaning")]
        WindowCleaning,
        [Description("Ceiling Systems Installer")]
        CeilingSystemsInstall,
        TL,
        [Description("Brickpoint Newly Constructed")]
        BC,
        [Description("Concrete Breaker")]
        COR,
        [Description("Posttension Concrete Installer")]
        CB,
        CONC,
        [Description("Decontamination/Hazmat Specialist")]
        ENJ,
        [Description("Construction")]
        FCP,
        [Description("Bridge and Structural Painter - Field, Shop")]
        BC2,        
        /// <summary>
        /// The member named CM (64) has the Description "IRONWORKER", while
        /// ElevatorConstructionMechanic (66) carries Alt("CM"), so the name CM and the Alt code CM
        /// point to different members.
        /// </summary>
        [Description("IRONWORKER")]
        CM,
        [Description("ASBESTOS INSULATOR")]
        [Alt("AS")]
        AsbestosInsulator,
        [Description("ELEVATOR CONSTRUCTION MECHANIC")]
        [Alt("CM")]
        ElevatorConstructionMechanic,
        [Description("JANITOR/CUSTODIAL")]
        JAN,
        [Description("PESTICIDE APPLICATOR/EXTERM MUST TAKE QAP")]
        PS,
        [Description("LICENSED SPRINKLER FITTER--TRANS 1999")]
        KP,
        [Description("Delegated Special Licensed Asbestos Handler")]
        DSLAH,
        [Description("Non Delegated Site Management Specialist")]
        MS,
        [Description("New Construction")]
        MCNC,
        [Description("HVACR")]
        NC,
        [Description("Boilermaker Union")]
        LA2,
        /// <summary>
        /// LA3 (75) and BW2 (84) share the Description "Boilermaker Non-Union".
        /// </summary>
        [Description("Boilermaker Non-Union")]
        LA3,
        [Description("Manufactured Housing")]
        CE,
        [Description("Bricklayer Non-Union")]
        EE2,        
        [Description("Brickpoint Limestone/Marble")]
        PB,
        [Description("Jamfix Corrective Work")]
        VM,
        [Description("Restoration of Historic Structures")]
        SW,
        [Description("Prime/Expander Newly Constructed")]
        PI,
        [Description("All Other Types-Newly Constructed")]
        RS,
        [Description("Electrical Testing")]
        EI,
        [Description("Boilermaker Non-Union")]
        BW2,
        PD,
        /// <summary>
        /// PI2 is the last member, value 86; adding a member at the end keeps every earlier number,
        /// whereas inserting or reordering shifts all that follow and changes the meaning of any
        /// number already saved.
        /// </summary>
        [Description("EMCP I")]
        PI2,

    }
}
