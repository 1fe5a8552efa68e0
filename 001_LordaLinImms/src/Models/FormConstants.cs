/*
 * Holds the names of the form field types as they are stored in revision attributes.
 */
namespace LordaLin.Imms.Models;

/// <summary>
/// The form field types, as stored in RevisionAttribute.FormFieldName.
/// </summary>
public static class FormConstants
{
    /// <summary>
    /// Code matches these values against stored strings, so changing one would stop existing
    /// records from matching it.
    /// </summary>
    public const string ShortTextField = "ShortText";
    public const string LongTextField = "LongText";
    public const string NumberField = "Number";
    public const string PickListField = "PickList";
    public const string CustomPickListField = "CustomPickList";
    public const string PictureField = "Picture";
    public const string FileField = "File";
    public const string SectionFieldName = "Section";
    public const string DocumentRepositoryField = "DocumentRepository";
    public const string CustomField = "CustomField";
    public const string ContentField = "Content";
    public const string NameField = "Name";
}
