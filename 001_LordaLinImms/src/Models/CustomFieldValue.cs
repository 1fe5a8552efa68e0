/*
 * Holds the value of one custom field for an EavAttribute, along with the value and file it was
 * loaded with. It coerces loosely typed input into the exact CLR types the rest of the class
 * expects. HasCurrentValue, IsDirty, StringValue and the To...AttributeValue builders depend on
 * NormalizeDynamicValues having run, since each one tests or unboxes Value as the long, double,
 * DateTime, string or choice type that Attribute.Datatype selects. IsDirty compares Value against
 * OldValue; file fields use FileData, OldFileData and Id instead. The builders turn the current
 * value into a typed entity attached to a device, SR, location, work form data or asset.
 */
#region

using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

#endregion

namespace LordaLin.Imms.Models;

public sealed partial class CustomFieldValue : ReactiveObject
{
    /// <summary>
    /// Shared by every instance. Case-insensitive matching lets a JSON choice object bind to
    /// AttributeChoice in NormalizeChoiceValue even when its property names differ only in letter
    /// case.
    /// </summary>
    private static JsonSerializerOptions JsonElementReadOptions { get; } = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// The Reactive generator turns this field and the marked ones below into public properties
    /// (FileData, Value, IsThumbnailDownloaded, ErrorMessage) that raise ReactiveUI change
    /// notifications. A non-null FileData makes IsFile true, which switches IsDirty and
    /// HasCurrentValue to their file handling.
    /// </summary>
    [Reactive] private FileMetaData? fileData;

    /// <summary>
    /// Typed as object so it can hold whatever shape arrived, such as a JsonElement, int or string,
    /// until NormalizeDynamicValues converts it. After that, Boolean fields hold 1L or 0L, not
    /// bool.
    /// </summary>
    [Reactive] private object? value;

    [Reactive] private bool isThumbnailDownloaded;

    /// <summary>
    /// The property target puts JsonIgnore on the generated ErrorMessage property, so the message
    /// text is not serialized.
    /// </summary>
    [Reactive] [property: JsonIgnore] private string? errorMessage;

    /// <summary>
    /// Excluded from JSON, so after deserialization it is null despite the null! initializer and
    /// must be reassigned. Every method except normalization reads Attribute.Datatype without a
    /// null check.
    /// </summary>
    [JsonIgnore] public EavAttribute Attribute { get; set; } = null!;

    public string? FileName { get; set; }

    /// <summary>
    /// The file loaded with the record. Its presence alone makes IsFile and HasCachedFile true, and
    /// DisplayFileData falls back to it when no new file was picked.
    /// </summary>
    public FileMetaData? OldFileData { get; set; }

    /// <summary>
    /// The value as loaded. IsDirty compares Value against it, and NormalizeDynamicValues coerces
    /// it the same way, so both sides end up with matching types.
    /// </summary>
    public object? OldValue { get; set; }

    public bool IsDefault { get; set; }

    public bool IsDeleted { get; set; }

    public bool IsCopied { get; set; }

    public string Uuid { get; set; } = null!;

    public long? SyncId { get; set; }

    public long? EavAssociationSyncId { get; set; }

    public long Id { get; set; }

    [JsonIgnore] public bool IsValuePickerVisible { get; set; }

    [JsonIgnore] public bool IsDatePickerVisible { get; set; }

    [JsonIgnore] public bool IsTimePickerVisible { get; set; }

    public bool BulkHasDifferentValues { get; set; }

    /// <summary>
    /// True only for Id 0 without BulkHasDifferentValues. For example, Id 0 with
    /// BulkHasDifferentValues set gives false, which also makes IsNewFile false.
    /// </summary>
    [JsonIgnore] public bool IsNew => Id == 0 && !BulkHasDifferentValues;

    /// <summary>
    /// Either file reference counts, so a field whose loaded file is still present stays a file
    /// field even after FileData is cleared.
    /// </summary>
    [JsonIgnore] public bool IsFile => FileData != null || OldFileData != null;

    [JsonIgnore] public bool IsDefaultFile => IsFile && IsDefault;

    [JsonIgnore] public bool IsNewFile => IsFile && IsNew;

    [JsonIgnore] public string CustomFieldName => Attribute.Name;

    [JsonIgnore] public bool HasCachedFile => OldFileData != null;

    /// <summary>
    /// Prefers the newly picked file over the loaded one.
    /// </summary>
    [JsonIgnore] public FileMetaData? DisplayFileData => FileData ?? OldFileData;

    [JsonIgnore] public bool SubmitFileAsReferenceOnly { get; set; }

    /// <summary>
    /// A deleted value counts as having a value, so a deletion still registers. HasNotDeletedValue
    /// is the variant that excludes deletions.
    /// </summary>
    public bool HasValue()
    {
        return IsDeleted || HasCurrentValue();
    }

    public bool HasNotDeletedValue()
    {
        return !IsDeleted && HasCurrentValue();
    }

    /// <summary>
    /// Each case checks for the exact boxed type. A Long field holding an int or an unconverted
    /// JsonElement therefore reports no value, and NormalizeDynamicValues has to run first for the
    /// answer to be meaningful.
    /// </summary>
    public bool HasCurrentValue()
    {
        if (IsDeleted)
        {
            return false;
        }

        switch (Attribute.Datatype)
        {
            case EavDatatype.String:
            case EavDatatype.Phone:
            case EavDatatype.Url:
            case EavDatatype.Email:
                // Whitespace-only text such as "  " counts as empty.
                return Value is string s && !string.IsNullOrWhiteSpace(s);
            case EavDatatype.Long:
                return Value is long;
            case EavDatatype.Double:
                return Value is double;
            case EavDatatype.Counter:
                // Counter values are stored as double, the same as Double.
                return Value is double;
            case EavDatatype.Datetime:
            case EavDatatype.Date:
                return Value is DateTime;
            case EavDatatype.Choice:
            case EavDatatype.Boolean:
                // Any non-null object counts, including 0L for a false Boolean.
                return Value != null;
            case EavDatatype.File:
            case EavDatatype.Signature:
                // Decided by the file references, not by Value.
                return IsFile;
            // An attribute without a datatype never has a value. An enum value not listed here
            // throws below.
            case null:
                return false;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Both the current and the loaded value are coerced, so IsDirty compares like with like. For
    /// example, on a Long field a loaded JsonElement 5 and an entered int 5 both become 5L.
    /// </summary>
    public void NormalizeDynamicValues()
    {
        Value = NormalizeDynamicValue(Value);
        OldValue = NormalizeDynamicValue(OldValue);
    }

    private object? NormalizeDynamicValue(object? dynamicValue)
    {
        // Attribute?. lets an unset Attribute leave the value untouched instead of throwing.
        // Boolean shares the long path, so true and false become 1L and 0L. File, Signature and
        // any unlisted datatype pass through unchanged, as does any input a converter cannot
        // handle.
        return Attribute?.Datatype switch
        {
            EavDatatype.Boolean or EavDatatype.Long => NormalizeLongValue(dynamicValue),
            EavDatatype.Choice => NormalizeChoiceValue(dynamicValue),
            EavDatatype.Datetime or EavDatatype.Date => NormalizeDateTimeValue(dynamicValue),
            EavDatatype.Double or EavDatatype.Counter => NormalizeDoubleValue(dynamicValue),
            EavDatatype.String or EavDatatype.Phone or EavDatatype.Url or EavDatatype.Email =>
                NormalizeStringValue(dynamicValue),
            _ => dynamicValue
        };
    }

    private static object? NormalizeChoiceValue(object? dynamicValue)
    {
        // Only a JSON object is converted. An already typed choice, null, or any other JsonElement
        // kind is returned as is.
        if (dynamicValue is not JsonElement { ValueKind: JsonValueKind.Object } choiceElement)
        {
            return dynamicValue;
        }

        // Deserialize throws JsonException when a property's JSON type does not match its target.
        // A null result falls back to the original element.
        return choiceElement.Deserialize<AttributeChoice>(JsonElementReadOptions) ?? dynamicValue;
    }

    private static object? NormalizeDateTimeValue(object? dynamicValue)
    {
        // JsonElement strings go through TryGetDateTime, which accepts ISO 8601 text. Plain
        // strings are parsed with the invariant culture and RoundtripKind, so a trailing Z yields
        // a Utc DateTime and text without a zone yields Unspecified. Unparsable input comes back
        // unchanged, and HasCurrentValue then reports no value.
        return dynamicValue switch
        {
            JsonElement { ValueKind: JsonValueKind.String } dateTimeElement when dateTimeElement.TryGetDateTime(
                out DateTime asDateTime) => asDateTime,
            string s when DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind,
                out DateTime parsedDateTime) => parsedDateTime,
            _ => dynamicValue
        };
    }

    private static object? NormalizeDoubleValue(object? dynamicValue)
    {
        // Any CLR numeric type listed or any JSON number is widened to double. Strings parse with
        // NumberStyles.Float in the invariant culture, so "1.5e3" becomes 1500.0, while "1,5"
        // fails and stays a string. Converting a decimal to double can lose precision.
        return dynamicValue switch
        {
            double => dynamicValue,
            long asLong => Convert.ToDouble(asLong, CultureInfo.InvariantCulture),
            int asInt => Convert.ToDouble(asInt, CultureInfo.InvariantCulture),
            decimal asDecimal => Convert.ToDouble(asDecimal, CultureInfo.InvariantCulture),
            JsonElement numberElement when numberElement.ValueKind == JsonValueKind.Number &&
                                           numberElement.TryGetDouble(out double asDouble) => asDouble,
            string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture,
                out double parsedDouble) => parsedDouble,
            _ => dynamicValue
        };
    }

    /// <summary>
    /// Converts only whole numbers: 3.0 becomes 3L, but 3.5 stays a double, which HasCurrentValue
    /// then treats as no value for a Long field. Convert.ToInt64 throws OverflowException for a
    /// whole double or decimal outside the long range, such as 1e20.
    /// </summary>
    private static object? NormalizeLongValue(object? dynamicValue)
    {
        // Arms are tried top to bottom. JSON numbers go through TryGetInt64 first, so large
        // integers stay exact. Only numbers it rejects, such as ones written with a fraction part,
        // are retried as a whole double, so 2.0 becomes 2L. JSON true and false map to 1L and 0L.
        // Strings parse with NumberStyles.Integer, so " -7 " becomes -7L while "7.0" stays a
        // string.
        return dynamicValue switch
        {
            long => dynamicValue,
            int asInt => Convert.ToInt64(asInt, CultureInfo.InvariantCulture),
            bool asBool => asBool ? 1L : 0L,
            double asDouble when asDouble % 1 == 0 => Convert.ToInt64(asDouble, CultureInfo.InvariantCulture),
            decimal asDecimal when asDecimal % 1 == 0 => Convert.ToInt64(asDecimal, CultureInfo.InvariantCulture),
            JsonElement longElement when longElement.ValueKind == JsonValueKind.Number &&
                                         longElement.TryGetInt64(out long asLong) => asLong,
            JsonElement { ValueKind: JsonValueKind.True } => 1L,
            JsonElement { ValueKind: JsonValueKind.False } => 0L,
            JsonElement numberElement when numberElement.ValueKind == JsonValueKind.Number &&
                                           numberElement.TryGetDouble(
                                               out double asDouble) && asDouble % 1 == 0 =>
                Convert.ToInt64(asDouble, CultureInfo.InvariantCulture),
            string s when long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture,
                out long parsedLong) => parsedLong,
            _ => dynamicValue
        };
    }

    /// <summary>
    /// Only a JSON string is unwrapped. A JSON number on a string field stays a JsonElement, and
    /// HasCurrentValue then reports no value.
    /// </summary>
    private static object? NormalizeStringValue(object? dynamicValue)
    {
        return dynamicValue switch
        {
            JsonElement { ValueKind: JsonValueKind.String } stringElement => stringElement.GetString(),
            _ => dynamicValue
        };
    }

    /// <summary>
    /// Answers whether this field needs saving. File fields are decided by newness alone. Other
    /// fields compare the normalized Value with OldValue, and two values of mismatched types are
    /// reported as unchanged.
    /// </summary>
    public bool IsDirty()
    {
        if (IsFile)
        {
            // IsFile is already true here, so this reduces to IsNew && !IsDefault. A file on a
            // record with a non-zero Id is never dirty here, whatever FileData holds.
            return IsNewFile && !IsDefaultFile;
        }

        // These null checks must come before the typed cases, whose patterns need both values
        // non-null.
        if (OldValue == null && Value == null)
        {
            return false;
        }

        // Setting or clearing a value always counts as a change, for example OldValue null and
        // Value 5L.
        if (OldValue == null && Value != null || OldValue != null && Value == null)
        {
            return true;
        }

        switch (Attribute.Datatype)
        {
            case EavDatatype.Boolean:
                // Booleans are compared in their 1L/0L long form. A bool or any other type on
                // either side yields false.
                return Value switch
                {
                    long newLongValue when OldValue is long oldLongValue =>
                        newLongValue != oldLongValue,
                    _ => false
                };
            case EavDatatype.Long:
                return Value switch
                {
                    long newLongValue when OldValue is long oldLongValue =>
                        newLongValue != oldLongValue,
                    _ => false
                };
            case EavDatatype.Choice:
                // Dirty when the value, magnitude or uuid differs. If either side is not a
                // Data.Entities.Choice, the result is false.
                return Value switch
                {
                    Data.Entities.Choice newChoice when OldValue is Data.Entities.Choice oldChoice =>
                        newChoice.Value != oldChoice.Value ||
                        newChoice.Magnitude != oldChoice.Magnitude ||
                        newChoice.Uuid != oldChoice.Uuid,
                    _ => false
                };
            case EavDatatype.Date:
                // DateTime.Compare compares ticks and ignores Kind, so equal ticks labelled Utc on
                // one side and Local on the other count as unchanged.
                return Value switch
                {
                    DateTime newDateTime when OldValue is DateTime oldDateTime =>
                        DateTime.Compare(newDateTime, oldDateTime) != 0,
                    _ => false
                };
            case EavDatatype.Datetime:
                return Value switch
                {
                    DateTime newDateTime when OldValue is DateTime oldDateTime =>
                        DateTime.Compare(newDateTime, oldDateTime) != 0,
                    _ => false
                };
            case EavDatatype.Double:
                // Uses < and > rather than !=, so NaN against any number, or NaN against NaN,
                // counts as unchanged. 1.0 against 1.0 gives false.
                return Value switch
                {
                    double newDouble when OldValue is double oldDouble =>
                        newDouble < oldDouble || newDouble > oldDouble,
                    _ => false
                };
            case EavDatatype.Counter:
                return Value switch
                {
                    double newDouble when OldValue is double oldDouble =>
                        newDouble < oldDouble || newDouble > oldDouble,
                    _ => false
                };
            case EavDatatype.Email:
                // Ordinal string comparison, so a change in letter case alone counts as a change.
                // The same rule holds for Phone, String and Url below.
                return Value switch
                {
                    string newString when OldValue is string oldString => newString != oldString,
                    _ => false
                };
            case EavDatatype.Phone:
                return Value switch
                {
                    string newString when OldValue is string oldString => newString != oldString,
                    _ => false
                };
            case EavDatatype.String:
                return Value switch
                {
                    string newString when OldValue is string oldString => newString != oldString,
                    _ => false
                };
            case EavDatatype.Url:
                return Value switch
                {
                    string newString when OldValue is string oldString => newString != oldString,
                    _ => false
                };
            // Reached only when neither FileData nor OldFileData is set, so IsNewFile is false
            // here and so is the result.
            case EavDatatype.File:
                return IsNewFile;
            case EavDatatype.Signature:
                return IsNewFile;
            // Any datatype not listed, including null, throws rather than returning false.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public string StringValue()
    {
        // Boolean shows yes only for exactly 1L; 0L, null or a bool all show no. Date and number
        // text uses the current culture because no provider is passed, so the slash becomes that
        // culture's date separator, and hh with tt gives a 12-hour clock. A value of the wrong
        // type yields an empty string. File names prefer FileName, then the new file's original
        // name, then the loaded file's.
        return Attribute.Datatype switch
        {
            EavDatatype.Boolean => Value is 1L ? AppResources.YesInternal : AppResources.NoInternal,
            EavDatatype.Long => Value is long l ? $"{l}" : string.Empty,
            EavDatatype.Choice => Value is AttributeChoice choice ? choice.Value : string.Empty,
            EavDatatype.Date => Value is DateTime d ? d.ToString("MM/dd/yy") : string.Empty,
            EavDatatype.Datetime => Value is DateTime dt ? dt.ToString("MM/dd/yy hh:mm tt") : string.Empty,
            EavDatatype.Double => Value is double d ? $"{d}" : string.Empty,
            EavDatatype.Counter => Value is double d ? $"{d}" : string.Empty,
            EavDatatype.Email => Value as string ?? string.Empty,
            EavDatatype.Phone => Value as string ?? string.Empty,
            EavDatatype.String => Value as string ?? string.Empty,
            EavDatatype.Url => Value as string ?? string.Empty,
            EavDatatype.File => FileName ?? DisplayFileData?.OriginalName ?? string.Empty,
            EavDatatype.Signature => (FileName ?? DisplayFileData?.OriginalName ?? string.Empty).GetSignatureName(),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Returns an empty string when a thumbnail is shown and the file name is only an IMG_ prefix
    /// followed by digit groups joined by single underscores. Any other file name, and any non-file
    /// field, comes back as StringValue gives it.
    /// </summary>
    public string DetailsStringValue(bool hasVisibleThumbnail)
    {
        string stringValue = StringValue();
        if (!hasVisibleThumbnail || !IsFile)
        {
            return stringValue;
        }

        // Strips the directory and extension, so "IMG_123_456.jpg" becomes "IMG_123_456".
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(stringValue);
        // The comparison ignores case, so "img_" matches too.
        if (!fileNameWithoutExtension.StartsWith("IMG_", StringComparison.OrdinalIgnoreCase))
        {
            return stringValue;
        }

        // Skips the four-character prefix just matched.
        ReadOnlySpan<char> timestampPart = fileNameWithoutExtension.AsSpan(4);
        // Starts as true so that a leading underscore, as in "IMG__12", is rejected just like a
        // doubled one.
        bool previousWasUnderscore = true;
        foreach (char c in timestampPart)
        {
            if (char.IsAsciiDigit(c))
            {
                previousWasUnderscore = false;
                continue;
            }

            // Any character other than a digit or '_', or a second underscore in a row, means the
            // name is not pure digit groups. For example, "IMG_12a" and "IMG_12__3" both return
            // the full text.
            if (c != '_' || previousWasUnderscore)
            {
                return stringValue;
            }

            previousWasUnderscore = true;
        }

        // An empty suffix ("IMG_") or a trailing underscore ("IMG_123_") keeps the name.
        // "IMG_123_456" passes every check and returns empty.
        return timestampPart.Length == 0 || previousWasUnderscore
            ? stringValue
            : string.Empty;
    }

    /// <summary>
    /// Runs DetailsStringValue once and reports whether it produced any text.
    /// </summary>
    public bool HasDetailsStringValue(bool hasVisibleThumbnail)
    {
        return !string.IsNullOrEmpty(DetailsStringValue(hasVisibleThumbnail));
    }

    /// <summary>
    /// Unboxing needs Value to already hold the exact type: long for Boolean and Long, double for
    /// Double and Counter, DateTime for both date kinds. A boxed int or a JsonElement throws
    /// InvalidCastException, and null throws NullReferenceException, so NormalizeDynamicValues and
    /// a value check have to come first. String casts let null through.
    /// </summary>
    public IEavValue ToDeviceAttributeValue(Data.Entities.Device device)
    {
        switch (Attribute.Datatype)
        {
            case EavDatatype.Boolean:
                // Boolean shares the long entity and carries 1L or 0L after normalization.
                return new DeviceAttributeLong
                {
                    Attribute = Attribute,
                    Value = (long)Value!,
                    Uuid = Uuid,
                    Device = device
                };
            case EavDatatype.Long:
                return new DeviceAttributeLong
                {
                    Attribute = Attribute,
                    Value = (long)Value!,
                    Uuid = Uuid,
                    Device = device
                };
            case EavDatatype.Choice:
                return new DeviceAttributeChoice
                {
                    Attribute = Attribute,
                    Value = (AttributeChoice)Value!,
                    Uuid = Uuid,
                    Device = device
                };
            case EavDatatype.Date:
                return new DeviceAttributeDatetime
                {
                    Attribute = Attribute,
                    Value = (DateTime)Value!,
                    Uuid = Uuid,
                    Device = device
                };
            case EavDatatype.Datetime:
                return new DeviceAttributeDatetime
                {
                    Attribute = Attribute,
                    Value = (DateTime)Value!,
                    Uuid = Uuid,
                    Device = device
                };
            case EavDatatype.Double:
                return new DeviceAttributeDouble
                {
                    Attribute = Attribute,
                    Value = (double)Value!,
                    Uuid = Uuid,
                    Device = device
                };
            case EavDatatype.Counter:
                return new DeviceAttributeDouble
                {
                    Attribute = Attribute,
                    Value = (double)Value!,
                    Uuid = Uuid,
                    Device = device
                };
            case EavDatatype.Email:
                return new DeviceAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Device = device
                };
            case EavDatatype.Phone:
                return new DeviceAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Device = device
                };
            case EavDatatype.String:
                return new DeviceAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Device = device
                };
            case EavDatatype.Url:
                return new DeviceAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Device = device
                };
            case EavDatatype.File:
                // Uses FileData only, not OldFileData. The null-forgiving operators let a missing
                // file or name pass through as null.
                return new DeviceAttributeFile
                {
                    Attribute = Attribute,
                    Value = FileData!,
                    FileName = FileName!,
                    Uuid = Uuid,
                    Device = device
                };
            case EavDatatype.Signature:
                return new DeviceAttributeFile
                {
                    Attribute = Attribute,
                    Value = FileData!,
                    FileName = FileName!,
                    Uuid = Uuid,
                    Device = device
                };
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Same mapping and unboxing preconditions as ToDeviceAttributeValue, with the result attached
    /// through Sr.
    /// </summary>
    public IEavValue ToCaseAttributeValue(SR @case)
    {
        switch (Attribute.Datatype)
        {
            case EavDatatype.Boolean:
                return new SRAttributeLong
                {
                    Attribute = Attribute,
                    Value = (long)Value!,
                    Uuid = Uuid,
                    Sr = @case
                };
            case EavDatatype.Long:
                return new SRAttributeLong
                {
                    Attribute = Attribute,
                    Value = (long)Value!,
                    Uuid = Uuid,
                    Sr = @case
                };
            case EavDatatype.Choice:
                return new SRAttributeChoice
                {
                    Attribute = Attribute,
                    Value = (AttributeChoice)Value!,
                    Uuid = Uuid,
                    Sr = @case
                };
            case EavDatatype.Date:
                return new SRAttributeDatetime
                {
                    Attribute = Attribute,
                    Value = (DateTime)Value!,
                    Uuid = Uuid,
                    Sr = @case
                };
            case EavDatatype.Datetime:
                return new SRAttributeDatetime
                {
                    Attribute = Attribute,
                    Value = (DateTime)Value!,
                    Uuid = Uuid,
                    Sr = @case
                };
            case EavDatatype.Double:
                return new SRAttributeDouble
                {
                    Attribute = Attribute,
                    Value = (double)Value!,
                    Uuid = Uuid,
                    Sr = @case
                };
            case EavDatatype.Counter:
                return new SRAttributeDouble
                {
                    Attribute = Attribute,
                    Value = (double)Value!,
                    Uuid = Uuid,
                    Sr = @case
                };
            case EavDatatype.Email:
                return new SRAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Sr = @case
                };
            case EavDatatype.Phone:
                return new SRAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Sr = @case
                };
            case EavDatatype.String:
                return new SRAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Sr = @case
                };
            case EavDatatype.Url:
                return new SRAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Sr = @case
                };
            case EavDatatype.File:
                return new SRAttributeFile
                {
                    Attribute = Attribute,
                    Value = FileData!,
                    FileName = FileName!,
                    Uuid = Uuid,
                    Sr = @case
                };
            case EavDatatype.Signature:
                return new SRAttributeFile
                {
                    Attribute = Attribute,
                    Value = FileData!,
                    FileName = FileName!,
                    Uuid = Uuid,
                    Sr = @case
                };
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Same mapping and preconditions as ToDeviceAttributeValue, with the result attached to the
    /// given location.
    /// </summary>
    public IEavValue ToLocationAttributeValue(Data.Entities.Location location)
    {
        switch (Attribute.Datatype)
        {
            case EavDatatype.Boolean:
                return new LocationAttributeLong
                {
                    Attribute = Attribute,
                    Value = (long)Value!,
                    Uuid = Uuid,
                    Location = location
                };
            case EavDatatype.Long:
                return new LocationAttributeLong
                {
                    Attribute = Attribute,
                    Value = (long)Value!,
                    Uuid = Uuid,
                    Location = location
                };
            case EavDatatype.Choice:
                return new LocationAttributeChoice
                {
                    Attribute = Attribute,
                    Value = (AttributeChoice)Value!,
                    Uuid = Uuid,
                    Location = location
                };
            case EavDatatype.Date:
                return new LocationAttributeDatetime
                {
                    Attribute = Attribute,
                    Value = (DateTime)Value!,
                    Uuid = Uuid,
                    Location = location
                };
            case EavDatatype.Datetime:
                return new LocationAttributeDatetime
                {
                    Attribute = Attribute,
                    Value = (DateTime)Value!,
                    Uuid = Uuid,
                    Location = location
                };
            case EavDatatype.Double:
                return new LocationAttributeDouble
                {
                    Attribute = Attribute,
                    Value = (double)Value!,
                    Uuid = Uuid,
                    Location = location
                };
            case EavDatatype.Counter:
                return new LocationAttributeDouble
                {
                    Attribute = Attribute,
                    Value = (double)Value!,
                    Uuid = Uuid,
                    Location = location
                };
            case EavDatatype.Email:
                return new LocationAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Location = location
                };
            case EavDatatype.Phone:
                return new LocationAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Location = location
                };
            case EavDatatype.String:
                return new LocationAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Location = location
                };
            case EavDatatype.Url:
                return new LocationAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Location = location
                };
            case EavDatatype.File:
                return new LocationAttributeFile
                {
                    Attribute = Attribute,
                    Value = FileData!,
                    FileName = FileName!,
                    Uuid = Uuid,
                    Location = location
                };
            case EavDatatype.Signature:
                return new LocationAttributeFile
                {
                    Attribute = Attribute,
                    Value = FileData!,
                    FileName = FileName!,
                    Uuid = Uuid,
                    Location = location
                };
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Same mapping and preconditions as ToDeviceAttributeValue, with the result attached through
    /// FormData.
    /// </summary>
    public IEavValue ToWorkFormNativeAttributeValue(WorkFormNativeData workFormData)
    {
        switch (Attribute.Datatype)
        {
            case EavDatatype.Boolean:
                return new WorkFormValueLong
                {
                    Attribute = Attribute,
                    Value = (long)Value!,
                    Uuid = Uuid,
                    FormData = workFormData
                };
            case EavDatatype.Long:
                return new WorkFormValueLong
                {
                    Attribute = Attribute,
                    Value = (long)Value!,
                    Uuid = Uuid,
                    FormData = workFormData
                };
            case EavDatatype.Choice:
                return new WorkFormValueChoice
                {
                    Attribute = Attribute,
                    Value = (AttributeChoice)Value!,
                    Uuid = Uuid,
                    FormData = workFormData
                };
            case EavDatatype.Date:
                return new WorkFormValueDatetime
                {
                    Attribute = Attribute,
                    Value = (DateTime)Value!,
                    Uuid = Uuid,
                    FormData = workFormData
                };
            case EavDatatype.Datetime:
                return new WorkFormValueDatetime
                {
                    Attribute = Attribute,
                    Value = (DateTime)Value!,
                    Uuid = Uuid,
                    FormData = workFormData
                };
            case EavDatatype.Double:
                return new WorkFormValueDouble
                {
                    Attribute = Attribute,
                    Value = (double)Value!,
                    Uuid = Uuid,
                    FormData = workFormData
                };
            case EavDatatype.Counter:
                return new WorkFormValueDouble
                {
                    Attribute = Attribute,
                    Value = (double)Value!,
                    Uuid = Uuid,
                    FormData = workFormData
                };
            case EavDatatype.Email:
                return new WorkFormValueString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    FormData = workFormData
                };
            case EavDatatype.Phone:
                return new WorkFormValueString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    FormData = workFormData
                };
            case EavDatatype.String:
                return new WorkFormValueString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    FormData = workFormData
                };
            case EavDatatype.Url:
                return new WorkFormValueString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    FormData = workFormData
                };
            case EavDatatype.File:
                return new WorkFormValueFile
                {
                    Attribute = Attribute,
                    Value = FileData!,
                    FileName = FileName!,
                    Uuid = Uuid,
                    FormData = workFormData
                };
            case EavDatatype.Signature:
                return new WorkFormValueFile
                {
                    Attribute = Attribute,
                    Value = FileData!,
                    FileName = FileName!,
                    Uuid = Uuid,
                    FormData = workFormData
                };
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Same mapping and preconditions as ToDeviceAttributeValue, with the result attached to the
    /// asset. Signature, like File, becomes the file entity built from FileData and FileName.
    /// </summary>
    public IEavValue ToAssetAttributeValue(Asset asset)
    {
        switch (Attribute.Datatype)
        {
            case EavDatatype.Boolean:
                return new AssetAttributeLong
                {
                    Attribute = Attribute,
                    Value = (long)Value!,
                    Uuid = Uuid,
                    Asset = asset
                };
            case EavDatatype.Long:
                return new AssetAttributeLong
                {
                    Attribute = Attribute,
                    Value = (long)Value!,
                    Uuid = Uuid,
                    Asset = asset
                };
            case EavDatatype.Choice:
                return new AssetAttributeChoice
                {
                    Attribute = Attribute,
                    Value = (AttributeChoice)Value!,
                    Uuid = Uuid,
                    Asset = asset
                };
            case EavDatatype.Date:
                return new AssetAttributeDatetime
                {
                    Attribute = Attribute,
                    Value = (DateTime)Value!,
                    Uuid = Uuid,
                    Asset = asset
                };
            case EavDatatype.Datetime:
                return new AssetAttributeDatetime
                {
                    Attribute = Attribute,
                    Value = (DateTime)Value!,
                    Uuid = Uuid,
                    Asset = asset
                };
            case EavDatatype.Double:
                return new AssetAttributeDouble
                {
                    Attribute = Attribute,
                    Value = (double)Value!,
                    Uuid = Uuid,
                    Asset = asset
                };
            case EavDatatype.Counter:
                return new AssetAttributeDouble
                {
                    Attribute = Attribute,
                    Value = (double)Value!,
                    Uuid = Uuid,
                    Asset = asset
                };
            case EavDatatype.Email:
                return new AssetAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Asset = asset
                };
            case EavDatatype.Phone:
                return new AssetAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Asset = asset
                };
            case EavDatatype.String:
                return new AssetAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Asset = asset
                };
            case EavDatatype.Url:
                return new AssetAttributeString
                {
                    Attribute = Attribute,
                    Value = (string)Value!,
                    Uuid = Uuid,
                    Asset = asset
                };
            case EavDatatype.File:
                return new AssetAttributeFile
                {
                    Attribute = Attribute,
                    Value = FileData!,
                    FileName = FileName!,
                    Uuid = Uuid,
                    Asset = asset
                };
            case EavDatatype.Signature:
                return new AssetAttributeFile
                {
                    Attribute = Attribute,
                    Value = FileData!,
                    FileName = FileName!,
                    Uuid = Uuid,
                    Asset = asset
                };
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
