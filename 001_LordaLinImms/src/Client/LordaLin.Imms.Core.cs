/*
 * Defines the fixed value sets the client sends and receives: login failures, client kinds,
 * maintenance and service-request settings, units and periods of measure, priorities, SLA states,
 * permissions and organization descriptors. Every member has an explicit integer, so reordering
 * declarations never changes a number. Most members also carry an EnumMember text, which is the
 * form written and read by serializers that honor that attribute. The integer and the text are
 * independent of each other. Several enums use the same text, such as "Unit" or "INSTALL", with
 * different numbers, so casting a value of one enum to another lands on an unrelated member. The
 * code holds no logic: only names, numbers and texts.
 */
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Because WrongPassword is 0, a LoginFailed field that is never assigned reads as
    /// WrongPassword. No member stands for "no failure", so the default value can't tell success
    /// apart from a wrong password.
    /// </summary>
    public enum LoginFailed
    {
        [System.Runtime.Serialization.EnumMember(Value = @"WrongPassword")]
        WrongPassword = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"ProviderNotFound")]
        ProviderNotFound = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"ProviderDisabled")]
        ProviderDisabled = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"ProviderConfigIssue")]
        ProviderConfigIssue = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"BackgroundServiceUser")]
        BackgroundServiceUser = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"AccountNotEnabled")]
        AccountNotEnabled = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"InvalidNamePassword")]
        InvalidNamePassword = 6,
        /// <summary>
        /// The member is always reached as LoginFailed.Exception, so it does not hide
        /// System.Exception anywhere in the namespace. PurchasingInfoStatus.Exception below works
        /// the same way.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"Exception")]
        Exception = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"AccountDoesNotExist")]
        AccountDoesNotExist = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"EmptyPasswordStored")]
        EmptyPasswordStored = 9,
        [System.Runtime.Serialization.EnumMember(Value = @"PasswordModificationDateNull")]
        PasswordModificationDateNull = 10,
        [System.Runtime.Serialization.EnumMember(Value = @"PasswordExpired")]
        PasswordExpired = 11,
        /// <summary>
        /// Members 12 and 13 concern certificates, and their texts match the member names letter
        /// for letter, including the upper-case "SSL" in NoSSLCertificate.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"InvalidCertificateCommonName")]
        InvalidCertificateCommonName = 12,
        [System.Runtime.Serialization.EnumMember(Value = @"NoSSLCertificate")]
        NoSSLCertificate = 13,
        [System.Runtime.Serialization.EnumMember(Value = @"SessionMaxExceeded")]
        SessionMaxExceeded = 14,
        [System.Runtime.Serialization.EnumMember(Value = @"AuthAttemptsMaxExceeded")]
        AuthAttemptsMaxExceeded = 15,
        /// <summary>
        /// The texts keep the upper-case acronym "OIDC" exactly as the member name spells it, so a
        /// text comparison must match that casing.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"MissingOIDCParameters")]
        MissingOIDCParameters = 16,
        [System.Runtime.Serialization.EnumMember(Value = @"AuthenticationRedirectRequired")]
        AuthenticationRedirectRequired = 17,
        [System.Runtime.Serialization.EnumMember(Value = @"ExternalAuthError")]
        ExternalAuthError = 18,
        [System.Runtime.Serialization.EnumMember(Value = @"InvalidOrInactiveAccessToken")]
        InvalidOrInactiveAccessToken = 19,
        [System.Runtime.Serialization.EnumMember(Value = @"FailedToGetUserDetails")]
        FailedToGetUserDetails = 20,
        [System.Runtime.Serialization.EnumMember(Value = @"FailedToGetAccessTokenByCode")]
        FailedToGetAccessTokenByCode = 21,
        [System.Runtime.Serialization.EnumMember(Value = @"NotGroupMember")]
        NotGroupMember = 22,
        /// <summary>
        /// The values run from 0 to 23 with no gaps. A cast integer outside that range, for example
        /// (LoginFailed)24, names no member, and Enum.IsDefined returns false for it.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"MultipleMatchingAccounts")]
        MultipleMatchingAccounts = 23,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Web is 0 and so is the default. The texts for Ios and Windows differ from the member names:
    /// Ios is written as "IOS" and Windows as "WINDOWS". Web and Android keep their names, so code
    /// that compares serialized text with ToString() output matches only some members.
    /// </summary>
    public enum LoginParametersClientType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"Web")]
        Web = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"Android")]
        Android = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"IOS")]
        Ios = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"WINDOWS")]
        Windows = 3,
        /// <summary>
        /// The WPF program's client type (WpfOAuthProvider); its wire text is the member name.
        /// </summary>
        PartnerAdministration = 4,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// The texts "INSTALL" and "UNINSTALL" are shared with MaintenanceCategoryType, but the numbers
    /// differ. Install is 0 here and 2 there, and Uninstall is 2 here and 3 there. So
    /// (MaintenanceCategoryType)MaintenanceAction.Install gives Problem, and mapping between the
    /// two enums must go through the text.
    /// </summary>
    public enum MaintenanceAction
    {
        [System.Runtime.Serialization.EnumMember(Value = @"INSTALL")]
        Install = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"REPLACE")]
        Replace = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"UNINSTALL")]
        Uninstall = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"UPDATE")]
        Update = 3,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Members 0 to 5 use upper-case codes as their texts. Members 6 to 10 continue the numbering
    /// with no gap but have no attribute, so one serialized stream of this type can hold both
    /// "TASK" and "Recurring".
    /// </summary>
    public enum MaintenanceCategoryType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"PROBLEM")]
        Problem = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"CONFIGURATION")]
        Configuration = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"INSTALL")]
        Install = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"UNINSTALL")]
        Uninstall = 3,
        /// <summary>
        /// Pm is written as "PM", so the text differs from the member name only by case.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"PM")]
        Pm = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"TASK")]
        Task = 5,
        // The categories below are named by the callers (system-generated cases, recurring/JHSC work
        // tickets, regular categories); their wire text is the member name.
        EmergencyManualRotation = 6,
        LocationalManualDayNight = 7,
        Recurring = 8,
        /// <summary>
        /// JHSC is 9. Its name is already all upper case, so its text happens to look like the
        /// attribute-coded members above it.
        /// </summary>
        JHSC = 9,
        RegularCategory = 10,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Each text here equals its member name. The text is fixed in the attribute, though, so
    /// renaming a member in code leaves the serialized form unchanged, while editing the attribute
    /// changes what goes over the wire.
    /// </summary>
    public enum MeasureCategory
    {
        [System.Runtime.Serialization.EnumMember(Value = @"Count")]
        Count = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"Length")]
        Length = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"Area")]
        Area = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"Volume")]
        Volume = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"Mass")]
        Mass = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"Service")]
        Service = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"Software")]
        Software = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"Logical")]
        Logical = 7,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Values 0 to 7 run from the longest period to the shortest, Year to Millisecond. Time (8) and
    /// Lifetime (9) come after them, so an integer comparison does not rank Lifetime as the longest
    /// period.
    /// </summary>
    public enum MeasurePeriod
    {
        /// <summary>
        /// MeasureUnit also has a member written "Year", but with value 53, so MeasurePeriod.Year
        /// (0) cast to MeasureUnit gives Unit.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"Year")]
        Year = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"Month")]
        Month = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"Week")]
        Week = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"Day")]
        Day = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"Hour")]
        Hour = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"Minute")]
        Minute = 5,
        /// <summary>
        /// MeasureUnit has no member written "Second" or "Millisecond", so these two periods have
        /// no text counterpart among the units.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"Second")]
        Second = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"Millisecond")]
        Millisecond = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"Time")]
        Time = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"Lifetime")]
        Lifetime = 9,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Eighty members, numbered 0 to 79 with no gaps. By name they fall into contiguous runs:
    /// counts and packaging (0–10), lengths (11–19), areas (20–30), volumes (31–45), masses
    /// (46–52), time spans (53–59) and license or service terms (60–79). A new member placed inside
    /// a run needs a number that is free; it cannot take the next one in the run.
    /// </summary>
    public enum MeasureUnit
    {
        [System.Runtime.Serialization.EnumMember(Value = @"Unit")]
        Unit = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"Piece")]
        Piece = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"Set")]
        Set = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"Part")]
        Part = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"Cartridge")]
        Cartridge = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"Assembly")]
        Assembly = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"Kit")]
        Kit = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"Pack")]
        Pack = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"Package")]
        Package = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"Lot")]
        Lot = 9,
        [System.Runtime.Serialization.EnumMember(Value = @"Each")]
        Each = 10,
        /// <summary>
        /// The length run starts here. Imperial units (11–14) come before metric ones (15–19).
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"Inch")]
        Inch = 11,
        [System.Runtime.Serialization.EnumMember(Value = @"Foot")]
        Foot = 12,
        [System.Runtime.Serialization.EnumMember(Value = @"Yard")]
        Yard = 13,
        [System.Runtime.Serialization.EnumMember(Value = @"Mile")]
        Mile = 14,
        [System.Runtime.Serialization.EnumMember(Value = @"Millimeter")]
        Millimeter = 15,
        [System.Runtime.Serialization.EnumMember(Value = @"Centimeter")]
        Centimeter = 16,
        [System.Runtime.Serialization.EnumMember(Value = @"Decimeter")]
        Decimeter = 17,
        [System.Runtime.Serialization.EnumMember(Value = @"Meter")]
        Meter = 18,
        [System.Runtime.Serialization.EnumMember(Value = @"Kilometer")]
        Kilometer = 19,
        /// <summary>
        /// The area run starts here. Acre (24) and Hectare (29) sit among the square units rather
        /// than in a separate group.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"SqInch")]
        SqInch = 20,
        [System.Runtime.Serialization.EnumMember(Value = @"SqFoot")]
        SqFoot = 21,
        [System.Runtime.Serialization.EnumMember(Value = @"SqYard")]
        SqYard = 22,
        [System.Runtime.Serialization.EnumMember(Value = @"SqMile")]
        SqMile = 23,
        [System.Runtime.Serialization.EnumMember(Value = @"Acre")]
        Acre = 24,
        [System.Runtime.Serialization.EnumMember(Value = @"SqMillimeter")]
        SqMillimeter = 25,
        [System.Runtime.Serialization.EnumMember(Value = @"SqCentimeter")]
        SqCentimeter = 26,
        [System.Runtime.Serialization.EnumMember(Value = @"SqDecimeter")]
        SqDecimeter = 27,
        [System.Runtime.Serialization.EnumMember(Value = @"SqMeter")]
        SqMeter = 28,
        [System.Runtime.Serialization.EnumMember(Value = @"Hectare")]
        Hectare = 29,
        [System.Runtime.Serialization.EnumMember(Value = @"SqKilometer")]
        SqKilometer = 30,
        /// <summary>
        /// The volume run starts here. Fluid measures (35–40) lie between the imperial cubic units
        /// and the metric cubic units.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"CubInch")]
        CubInch = 31,
        [System.Runtime.Serialization.EnumMember(Value = @"CubFoot")]
        CubFoot = 32,
        [System.Runtime.Serialization.EnumMember(Value = @"CubYard")]
        CubYard = 33,
        [System.Runtime.Serialization.EnumMember(Value = @"CubMile")]
        CubMile = 34,
        [System.Runtime.Serialization.EnumMember(Value = @"FlOunce")]
        FlOunce = 35,
        [System.Runtime.Serialization.EnumMember(Value = @"Pint")]
        Pint = 36,
        [System.Runtime.Serialization.EnumMember(Value = @"Quart")]
        Quart = 37,
        [System.Runtime.Serialization.EnumMember(Value = @"Gallon")]
        Gallon = 38,
        [System.Runtime.Serialization.EnumMember(Value = @"MilliLiter")]
        MilliLiter = 39,
        [System.Runtime.Serialization.EnumMember(Value = @"Liter")]
        Liter = 40,
        [System.Runtime.Serialization.EnumMember(Value = @"CubMillimeter")]
        CubMillimeter = 41,
        [System.Runtime.Serialization.EnumMember(Value = @"CubCentimeter")]
        CubCentimeter = 42,
        [System.Runtime.Serialization.EnumMember(Value = @"CubDecimeter")]
        CubDecimeter = 43,
        [System.Runtime.Serialization.EnumMember(Value = @"CubMeter")]
        CubMeter = 44,
        [System.Runtime.Serialization.EnumMember(Value = @"CubKilometer")]
        CubKilometer = 45,
        /// <summary>
        /// The mass run starts here and ends at Tonne (52).
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"Ounce")]
        Ounce = 46,
        [System.Runtime.Serialization.EnumMember(Value = @"Pound")]
        Pound = 47,
        [System.Runtime.Serialization.EnumMember(Value = @"STon")]
        STon = 48,
        [System.Runtime.Serialization.EnumMember(Value = @"Milligram")]
        Milligram = 49,
        [System.Runtime.Serialization.EnumMember(Value = @"Gram")]
        Gram = 50,
        [System.Runtime.Serialization.EnumMember(Value = @"Kilogram")]
        Kilogram = 51,
        [System.Runtime.Serialization.EnumMember(Value = @"Tonne")]
        Tonne = 52,
        /// <summary>
        /// The time run starts here and ends with Time (59). Lifetime is not in this run; it is 77,
        /// in the terms run.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"Year")]
        Year = 53,
        [System.Runtime.Serialization.EnumMember(Value = @"Month")]
        Month = 54,
        [System.Runtime.Serialization.EnumMember(Value = @"Week")]
        Week = 55,
        [System.Runtime.Serialization.EnumMember(Value = @"Day")]
        Day = 56,
        [System.Runtime.Serialization.EnumMember(Value = @"Hour")]
        Hour = 57,
        [System.Runtime.Serialization.EnumMember(Value = @"Minute")]
        Minute = 58,
        [System.Runtime.Serialization.EnumMember(Value = @"Time")]
        Time = 59,
        /// <summary>
        /// The terms run starts here. Several of its texts, such as "License", "Support" and
        /// "Agreement", also appear in SKUType with other numbers: License is 60 here and 27 there.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"License")]
        License = 60,
        [System.Runtime.Serialization.EnumMember(Value = @"User")]
        User = 61,
        [System.Runtime.Serialization.EnumMember(Value = @"Site")]
        Site = 62,
        [System.Runtime.Serialization.EnumMember(Value = @"OnSite")]
        OnSite = 63,
        [System.Runtime.Serialization.EnumMember(Value = @"Training")]
        Training = 64,
        [System.Runtime.Serialization.EnumMember(Value = @"Support")]
        Support = 65,
        [System.Runtime.Serialization.EnumMember(Value = @"Free")]
        Free = 66,
        [System.Runtime.Serialization.EnumMember(Value = @"Upgrade")]
        Upgrade = 67,
        [System.Runtime.Serialization.EnumMember(Value = @"Installation")]
        Installation = 68,
        [System.Runtime.Serialization.EnumMember(Value = @"Maintenance")]
        Maintenance = 69,
        [System.Runtime.Serialization.EnumMember(Value = @"Limited")]
        Limited = 70,
        [System.Runtime.Serialization.EnumMember(Value = @"Unlimited")]
        Unlimited = 71,
        [System.Runtime.Serialization.EnumMember(Value = @"Copy")]
        Copy = 72,
        [System.Runtime.Serialization.EnumMember(Value = @"Bundle")]
        Bundle = 73,
        [System.Runtime.Serialization.EnumMember(Value = @"Bulk")]
        Bulk = 74,
        [System.Runtime.Serialization.EnumMember(Value = @"Protection")]
        Protection = 75,
        /// <summary>
        /// Oem is written as "OEM", one of the few texts in this enum that differs from its member
        /// name.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"OEM")]
        Oem = 76,
        [System.Runtime.Serialization.EnumMember(Value = @"Lifetime")]
        Lifetime = 77,
        [System.Runtime.Serialization.EnumMember(Value = @"Agreement")]
        Agreement = 78,
        [System.Runtime.Serialization.EnumMember(Value = @"Record")]
        Record = 79,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// The first four members have named texts. The rest are numbered on the wire one higher than
    /// their integer: Metric5 is 4 and writes "METRIC5", Metric8 is 7 and writes "METRIC8".
    /// </summary>
    public enum MetricType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"ACKNOWLEDGE")]
        Acknowledge = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"INITIAL_RESPONSE")]
        InitialResponse = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"ON_SITE")]
        OnSite = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"RESOLUTION")]
        Resolution = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"METRIC5")]
        Metric5 = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"METRIC6")]
        Metric6 = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"METRIC7")]
        Metric7 = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"METRIC8")]
        Metric8 = 7,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Unknown is 0, so an unassigned status reads as Unknown, not Unavailable. There are no
    /// EnumMember attributes, so a text-based serializer writes the member names as they stand.
    /// </summary>
    public enum NetworkStatus
    {
        Unknown = 0,
        Unavailable = 1,
        Available = 2,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// The texts use upper snake case, for example WebUiGetRedirect is written as
    /// "WEB_UI_GET_REDIRECT". DeviceAuthorizationCode is 0 and is therefore the default flow.
    /// </summary>
    public enum OIDCFlowType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"DEVICE_AUTHORIZATION_CODE")]
        DeviceAuthorizationCode = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"DEVICE_TOKENS")]
        DeviceTokens = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"WEB_UI")]
        WebUi = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"WEB_UI_GET_REDIRECT")]
        WebUiGetRedirect = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"BEARER_TOKEN")]
        BearerToken = 4,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Approved is 0, so an unassigned value reads as Approved. Unknown is 3 and is never the
    /// default.
    /// </summary>
    public enum OrganizationExternalStatus
    {
        [System.Runtime.Serialization.EnumMember(Value = @"Approved")]
        Approved = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"Draft")]
        Draft = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"PendingQC")]
        PendingQC = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"Unknown")]
        Unknown = 3,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// None is 0 and the default. Its text "_none" is the only one in these enums with a leading
    /// underscore, so it can't be recovered from the member name.
    /// </summary>
    public enum OrganizationRoleEnum
    {
        [System.Runtime.Serialization.EnumMember(Value = @"_none")]
        None = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"Manufacturer")]
        Manufacturer = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"Vendor")]
        Vendor = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"Customer")]
        Customer = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"Contractor")]
        Contractor = 4,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Three group values with upper snake case texts. Nothing in this code links them to the
    /// members of OrganizationRoleEnum.
    /// </summary>
    public enum OrganizationRoleGroupEnum
    {
        [System.Runtime.Serialization.EnumMember(Value = @"MANUFACTURERS_AND_VENDORS")]
        ManufacturersAndVendors = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"CONTRACT_PARTICIPANTS")]
        ContractParticipants = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"MIXED")]
        Mixed = 2,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Twenty-four members, numbered 0 to 23, each with a text equal to its name. Business is 0 and
    /// so is the default; Law (22) and Legal (23) are distinct values.
    /// </summary>
    public enum OrganizationType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"Business")]
        Business = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"Scientific")]
        Scientific = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"Health")]
        Health = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"Training")]
        Training = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"Educational")]
        Educational = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"Cultural")]
        Cultural = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"Religious")]
        Religious = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"Farming")]
        Farming = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"Mutual")]
        Mutual = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"Sports")]
        Sports = 9,
        [System.Runtime.Serialization.EnumMember(Value = @"Employee")]
        Employee = 10,
        [System.Runtime.Serialization.EnumMember(Value = @"Youth")]
        Youth = 11,
        [System.Runtime.Serialization.EnumMember(Value = @"Social")]
        Social = 12,
        [System.Runtime.Serialization.EnumMember(Value = @"Environmental")]
        Environmental = 13,
        [System.Runtime.Serialization.EnumMember(Value = @"Housing")]
        Housing = 14,
        [System.Runtime.Serialization.EnumMember(Value = @"Community")]
        Community = 15,
        [System.Runtime.Serialization.EnumMember(Value = @"Rights")]
        Rights = 16,
        [System.Runtime.Serialization.EnumMember(Value = @"Legislative")]
        Legislative = 17,
        [System.Runtime.Serialization.EnumMember(Value = @"Advocacy")]
        Advocacy = 18,
        [System.Runtime.Serialization.EnumMember(Value = @"Government")]
        Government = 19,
        [System.Runtime.Serialization.EnumMember(Value = @"Municipal")]
        Municipal = 20,
        [System.Runtime.Serialization.EnumMember(Value = @"Military")]
        Military = 21,
        [System.Runtime.Serialization.EnumMember(Value = @"Law")]
        Law = 22,
        [System.Runtime.Serialization.EnumMember(Value = @"Legal")]
        Legal = 23,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Web is 0 and the default origin. The texts use upper snake case, for example BulkImport is
    /// written as "BULK_IMPORT".
    /// </summary>
    public enum Origin
    {
        [System.Runtime.Serialization.EnumMember(Value = @"WEB")]
        Web = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"BULK_IMPORT")]
        BulkImport = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"MOBILE")]
        Mobile = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"WEB_SERVICE")]
        WebService = 3,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Three association targets, 0 to 2, each with a text equal to its name.
    /// </summary>
    public enum PMRuleAssociationType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"DeviceTypes")]
        DeviceTypes = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"Devices")]
        Devices = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"ParentDevices")]
        ParentDevices = 2,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Draft is 0 and the default status. OrganizationExternalStatus also writes "Draft", but there
    /// it is 1, so the shared text does not mean a shared number.
    /// </summary>
    public enum PMRuleStatus
    {
        [System.Runtime.Serialization.EnumMember(Value = @"Draft")]
        Draft = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"Active")]
        Active = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"Inactive")]
        Inactive = 2,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Command is 0 and the default category.
    /// </summary>
    public enum PermissionCategory
    {
        [System.Runtime.Serialization.EnumMember(Value = @"COMMAND")]
        Command = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"VIRTUAL")]
        Virtual = 1,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// The enum has no [Flags] attribute, and its values are consecutive integers, not bits.
    /// Combining them with a bitwise OR does not give a set of modes: Read | Create is 0 | 1 = 1,
    /// which reads as Create alone. Likewise Create | Update is 3, which reads as Delete.
    /// </summary>
    public enum PermissionMode
    {
        [System.Runtime.Serialization.EnumMember(Value = @"READ")]
        Read = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"CREATE")]
        Create = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"UPDATE")]
        Update = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"DELETE")]
        Delete = 3,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Global is 0, so an unassigned scope reads as Global rather than Container.
    /// </summary>
    public enum PermissionScope
    {
        [System.Runtime.Serialization.EnumMember(Value = @"GLOBAL")]
        Global = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"CONTAINER")]
        Container = 1,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Urgent is 0 and therefore the default. The five named levels take 0 to 4, from Urgent to
    /// None, so an integer comparison puts Urgent first. The numbered levels continue after None
    /// and each holds one less than its name, so Pn equals n − 1: P6 is 5, P10 is 9 and P15 is 14.
    /// </summary>
    public enum PriorityEnum
    {
        [System.Runtime.Serialization.EnumMember(Value = @"Urgent")]
        Urgent = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"High")]
        High = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"Medium")]
        Medium = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"Low")]
        Low = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"None")]
        None = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"P6")]
        P6 = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"P7")]
        P7 = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"P8")]
        P8 = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"P9")]
        P9 = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"P10")]
        P10 = 9,
        [System.Runtime.Serialization.EnumMember(Value = @"P11")]
        P11 = 10,
        [System.Runtime.Serialization.EnumMember(Value = @"P12")]
        P12 = 11,
        [System.Runtime.Serialization.EnumMember(Value = @"P13")]
        P13 = 12,
        [System.Runtime.Serialization.EnumMember(Value = @"P14")]
        P14 = 13,
        [System.Runtime.Serialization.EnumMember(Value = @"P15")]
        P15 = 14,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// NoProblem is 0, so an unassigned cause reads as NoProblem.
    /// </summary>
    public enum ProblemCauseCategory
    {
        [System.Runtime.Serialization.EnumMember(Value = @"NoProblem")]
        NoProblem = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"External")]
        External = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"Operation")]
        Operation = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"Installation")]
        Installation = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"Internal")]
        Internal = 4,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Queued is 0 and the default. Completed (2) and Canceled (3) are separate members, so a check
    /// for finished processing must test both.
    /// </summary>
    public enum ProcessingStatus
    {
        [System.Runtime.Serialization.EnumMember(Value = @"QUEUED")]
        Queued = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"IN_PROGRESS")]
        InProgress = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"COMPLETED")]
        Completed = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"CANCELED")]
        Canceled = 3,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Exception is 4 and follows Received (3), so the integer order is not a strict sequence of
    /// purchasing steps. Requested is 0 and the default.
    /// </summary>
    public enum PurchasingInfoStatus
    {
        [System.Runtime.Serialization.EnumMember(Value = @"REQUESTED")]
        Requested = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"APPROVED")]
        Approved = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"ORDERED")]
        Ordered = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"RECEIVED")]
        Received = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"EXCEPTION")]
        Exception = 4,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Regular is 0 and the default term. The texts are the upper-case names with no separator, for
    /// example "DOUBLETIME".
    /// </summary>
    public enum RateTerm
    {
        [System.Runtime.Serialization.EnumMember(Value = @"REGULAR")]
        Regular = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"OVERTIME")]
        Overtime = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"DOUBLETIME")]
        Doubletime = 2,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Once is 0, so an unassigned recurrence reads as Once.
    /// </summary>
    public enum RecurrenceType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"Once")]
        Once = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"Daily")]
        Daily = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"Weekly")]
        Weekly = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"Monthly")]
        Monthly = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"Annually")]
        Annually = 4,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Forty-five members, numbered 0 to 44. Many texts are shared with MeasureUnit at other
    /// numbers: "Cartridge" is 10 here and 4 there, and "Bundle" is 18 here and 73 there.
    /// Converting between the two enums therefore has to go by text. Texts that exist only in
    /// MeasureUnit, such as "Minute", "Record" or the length units, have no counterpart here.
    /// </summary>
    public enum SKUType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"Unit")]
        Unit = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"Piece")]
        Piece = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"Set")]
        Set = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"Box")]
        Box = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"Tin")]
        Tin = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"Can")]
        Can = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"Packet")]
        Packet = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"Container")]
        Container = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"Bag")]
        Bag = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"Barrel")]
        Barrel = 9,
        /// <summary>
        /// From here through Package (14) the texts repeat MeasureUnit members, but each number is
        /// six higher than in MeasureUnit. For example, "Kit" is 6 there and 12 here.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"Cartridge")]
        Cartridge = 10,
        [System.Runtime.Serialization.EnumMember(Value = @"Assembly")]
        Assembly = 11,
        [System.Runtime.Serialization.EnumMember(Value = @"Kit")]
        Kit = 12,
        [System.Runtime.Serialization.EnumMember(Value = @"Pack")]
        Pack = 13,
        [System.Runtime.Serialization.EnumMember(Value = @"Package")]
        Package = 14,
        [System.Runtime.Serialization.EnumMember(Value = @"Reel")]
        Reel = 15,
        [System.Runtime.Serialization.EnumMember(Value = @"Roll")]
        Roll = 16,
        [System.Runtime.Serialization.EnumMember(Value = @"Spool")]
        Spool = 17,
        [System.Runtime.Serialization.EnumMember(Value = @"Bundle")]
        Bundle = 18,
        [System.Runtime.Serialization.EnumMember(Value = @"Lot")]
        Lot = 19,
        [System.Runtime.Serialization.EnumMember(Value = @"Tube")]
        Tube = 20,
        /// <summary>
        /// The time spans start here and run to Time (26). There is no "Minute", unlike the same
        /// run in MeasureUnit, and Lifetime is 43, not part of this run.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = @"Year")]
        Year = 21,
        [System.Runtime.Serialization.EnumMember(Value = @"Month")]
        Month = 22,
        [System.Runtime.Serialization.EnumMember(Value = @"Week")]
        Week = 23,
        [System.Runtime.Serialization.EnumMember(Value = @"Day")]
        Day = 24,
        [System.Runtime.Serialization.EnumMember(Value = @"Hour")]
        Hour = 25,
        [System.Runtime.Serialization.EnumMember(Value = @"Time")]
        Time = 26,
        [System.Runtime.Serialization.EnumMember(Value = @"License")]
        License = 27,
        [System.Runtime.Serialization.EnumMember(Value = @"User")]
        User = 28,
        [System.Runtime.Serialization.EnumMember(Value = @"Site")]
        Site = 29,
        [System.Runtime.Serialization.EnumMember(Value = @"OnSite")]
        OnSite = 30,
        [System.Runtime.Serialization.EnumMember(Value = @"Training")]
        Training = 31,
        [System.Runtime.Serialization.EnumMember(Value = @"Support")]
        Support = 32,
        [System.Runtime.Serialization.EnumMember(Value = @"Free")]
        Free = 33,
        [System.Runtime.Serialization.EnumMember(Value = @"Upgrade")]
        Upgrade = 34,
        [System.Runtime.Serialization.EnumMember(Value = @"Installation")]
        Installation = 35,
        [System.Runtime.Serialization.EnumMember(Value = @"Maintenance")]
        Maintenance = 36,
        [System.Runtime.Serialization.EnumMember(Value = @"Limited")]
        Limited = 37,
        [System.Runtime.Serialization.EnumMember(Value = @"Unlimited")]
        Unlimited = 38,
        [System.Runtime.Serialization.EnumMember(Value = @"Copy")]
        Copy = 39,
        [System.Runtime.Serialization.EnumMember(Value = @"Bulk")]
        Bulk = 40,
        [System.Runtime.Serialization.EnumMember(Value = @"Protection")]
        Protection = 41,
        [System.Runtime.Serialization.EnumMember(Value = @"OEM")]
        Oem = 42,
        [System.Runtime.Serialization.EnumMember(Value = @"Lifetime")]
        Lifetime = 43,
        [System.Runtime.Serialization.EnumMember(Value = @"Agreement")]
        Agreement = 44,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// WithinSLA is 0, so an unassigned compliance reads as within SLA. NotStarted is 4, so a value
    /// that was never computed can't be told apart from one that was met.
    /// </summary>
    public enum SLACompliance
    {
        [System.Runtime.Serialization.EnumMember(Value = @"WithinSLA")]
        WithinSLA = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"AtRisk")]
        AtRisk = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"OutsideSLA")]
        OutsideSLA = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"NoThreshold")]
        NoThreshold = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"NotStarted")]
        NotStarted = 4,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Running is 0 and the default status.
    /// </summary>
    public enum SLAStatus
    {
        [System.Runtime.Serialization.EnumMember(Value = @"Running")]
        Running = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"Paused")]
        Paused = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"Stopped")]
        Stopped = 2,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Sr is 0 and writes "SR"; Transition is 1 and writes "TRANSITION".
    /// </summary>
    public enum SRBulkImportType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"SR")]
        Sr = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"TRANSITION")]
        Transition = 1,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// The texts are the short upper-case codes "TM" and "FFP", each different from its Pascal-case
    /// member name. Tm is 0 and the default.
    /// </summary>
    public enum SRCategoryBillingType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"TM")]
        Tm = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"FFP")]
        Ffp = 1,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Strict is 0, so an unassigned enforcement reads as Strict rather than Relaxed.
    /// </summary>
    public enum SRCategoryDeviceTypeEnforcement
    {
        [System.Runtime.Serialization.EnumMember(Value = @"STRICT")]
        Strict = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"RELAXED")]
        Relaxed = 1,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// NamedRange is 0 and the default. The texts use upper snake case, for example LabelAndOffset
    /// is written as "LABEL_AND_OFFSET".
    /// </summary>
    public enum SREstimateLookupType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"NAMED_RANGE")]
        NamedRange = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"LABEL_AND_OFFSET")]
        LabelAndOffset = 1,
    }
}
namespace LordaLin.Imms.Client
{
    /// <summary>
    /// DirectEntry is 0 and the default estimate type. ExcelFile is written as "EXCEL_FILE".
    /// </summary>
    public enum SREstimateType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"DIRECT_ENTRY")]
        DirectEntry = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"EXCEL_FILE")]
        ExcelFile = 1,
    }
}
